/*
 * Request types that carry a body. The untyped base keeps the body as an object and serializes it
 * to JSON with the settings inherited from BaseRequest. The generic subclass exposes the same
 * value as a typed Body property.
 */
using Newtonsoft.Json;

namespace Norrozo.Common.AspNet.Client
{
    public abstract class BaseBodyRequest<_Response_> : BaseRequest<_Response_>
        where _Response_ : BaseResponse
    {
        public object BodyObject { get; protected set; }

        public BaseBodyRequest(object body) : base()
        {
            BodyObject = body;
        }

        public BaseBodyRequest(object body, string uri) : base(uri)
        {
            BodyObject = body;
        }

        public virtual string GetRequestBody()
        {
            // Serialized on every call, so a Body changed after construction is what the next
            // request sends.
            return JsonConvert.SerializeObject(BodyObject, _settings);
        }
    }

    public abstract class BaseBodyRequest<_Response_, _Body_> : BaseBodyRequest<_Response_>
        where _Response_ : BaseResponse
    {
        public _Body_ Body
        {
            get
            {
                return (_Body_)BodyObject;
            }
            set
            {
                BodyObject = value;
            }
        }

        public BaseBodyRequest(_Body_ body) : base(body)
        {
        }

        public BaseBodyRequest(_Body_ body, string uri) : base(body, uri)
        {

        }
    }
}
