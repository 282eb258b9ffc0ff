/*
 * DELETE request carrying a JSON body; BaseHttpWebClient.DeleteWithBody sends it through an
 * explicit HttpRequestMessage.
 */
namespace Norrozo.Common.AspNet.Client
{
    public class DeleteBodyRequest<_Response_, _Body_> : BaseBodyRequest<_Response_, _Body_>
        where _Response_ : BaseResponse
    {
        public DeleteBodyRequest(_Body_ body) : base(body)
        {

        }

        public DeleteBodyRequest(_Body_ body, string uri) : base(body, uri)
        {

        }
    }
}
