/*
 * Web API result carrying an API version string alongside the inherited Success flag and Message.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class ApiVersionModel : BaseWebApiResultModel
    {
        [DataMember]
        public string ApiVersion { get; set; }
    }
}
