/*
 * Base for single-result web API responses, pairing a Success flag with an optional
 * key-and-description message.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class BaseWebApiResultModel
    {
        [DataMember]
        public bool Success { get; set; }

        [DataMember]
        public ResultMessageModel Message { get; set; }
    }

}
