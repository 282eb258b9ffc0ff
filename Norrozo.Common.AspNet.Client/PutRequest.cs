/*
 * PUT request with a typed JSON body, which BaseHttpWebClient.Put sends via PutAsync.
 */
namespace Norrozo.Common.AspNet.Client
{
    public class PutRequest<_Response_, _Body_> : BaseBodyRequest<_Response_, _Body_>
        where _Response_ : BaseResponse
    {
        public PutRequest(_Body_ body) : base(body)
        {

        }

        public PutRequest(_Body_ body, string uri) : base(body, uri)
        {

        }
    }
}
