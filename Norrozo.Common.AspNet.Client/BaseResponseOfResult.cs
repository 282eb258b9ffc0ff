using Newtonsoft.Json;
using System;

namespace Norrozo.Common.AspNet.Client
{
    public class BaseResponse<_Result_> : BaseResponse
    {
        protected JsonSerializerSettings _settings;

        public BaseResponse()
        {
            _settings = new JsonSerializerSettings();
            _settings.Formatting = Formatting.Indented;
        }

        public _Result_ Result { get; protected set; }

        public override Type ResultType => typeof(_Result_);

        /// <summary>
        /// A null content leaves Result at its default. A value of another type throws, and
        /// HandleResponse passes that on to its caller.
        /// </summary>
        public override void LoadObjectResult(object content)
        {
            if (content is _Result_)
            {
                Result = (_Result_)content;
            }
            else if (content != null)
            {
                throw new Exception($"Type not matching '{ResultType.Name}' and '{content.GetType().Name}");
            }
        }
    }
}
