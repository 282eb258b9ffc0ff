/*
 * Web API result wrapping a ServerInformation snapshot with the inherited Success flag and
 * Message.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class ServerInformationResultModel : BaseWebApiResultModel
    {
        [DataMember]
        public ServerInformation ServerInformation { get; set; }
    }
}
