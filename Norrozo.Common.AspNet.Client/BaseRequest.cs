/*
 * Base for request objects. It holds the relative URI and a Response slot. Its URI constructor
 * creates the indented JSON settings used to serialize bodies.
 */
using Newtonsoft.Json;

namespace Norrozo.Common.AspNet.Client
{
    public abstract class BaseRequest<_Response_>
        where _Response_ : BaseResponse
    {
        protected JsonSerializerSettings _settings;

        public _Response_ Response { get; internal set; }

        public virtual string Uri { get; protected set; }

        protected BaseRequest()
        {

        }

        protected BaseRequest(string uri)
        {
            Uri = uri;
            _settings = new JsonSerializerSettings();
            _settings.Formatting = Formatting.Indented;
        }
    }
}
