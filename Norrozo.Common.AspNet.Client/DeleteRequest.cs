/*
 * Bodiless GET and DELETE request types that add nothing to BaseRequest. Get requires a
 * GetRequest, while Delete accepts any BaseRequest.
 */
namespace Norrozo.Common.AspNet.Client
{
    public class GetRequest<_Response_> : BaseRequest<_Response_>
        where _Response_ : BaseResponse
    {
        public GetRequest() : base() { }

        public GetRequest(string uri) : base(uri)
        {

        }
    }

    public class DeleteRequest<_Response_> : BaseRequest<_Response_>
        where _Response_ : BaseResponse
    {
        public DeleteRequest() : base() { }

        public DeleteRequest(string uri) : base(uri)
        {
            
        }
    }
}
