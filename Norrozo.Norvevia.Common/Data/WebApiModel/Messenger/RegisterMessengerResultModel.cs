/*
 * Registration result returning an authorization key string along with the inherited Message.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class RegisterMessengerResultModel : BaseWebApiResult
    {
        [DataMember]
        public string AuthorizationKey { get; set; }
    }
}
