/*
 * POST request with a typed JSON body, which BaseHttpWebClient.Post sends via PostAsync.
 */
namespace Norrozo.Common.AspNet.Client
{
    public class PostRequest<_Response_, _Body_> : BaseBodyRequest<_Response_, _Body_>
        where _Response_ : BaseResponse
    {
        public PostRequest(_Body_ body) : base(body)
        {

        }

        public PostRequest(_Body_ body, string uri) : base(body, uri)
        {

        }
    }
}
