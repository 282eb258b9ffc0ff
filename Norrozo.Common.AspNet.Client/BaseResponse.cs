/*
 * ResultType tells HandleResponse what to parse into. LoadObjectResult receives the converted
 * value, and this base ignores it.
 */
using Newtonsoft.Json;
using System;

namespace Norrozo.Common.AspNet.Client
{
    public abstract class BaseResponse
    {
        public Exception Exception { get; internal set; }

        public abstract Type ResultType { get; }

        public BaseResponse()
        {

        }

        public virtual void LoadObjectResult(object content)
        {

        }
    }
}
