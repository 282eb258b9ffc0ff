/*
 * Request body carrying a single token string as a data contract.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class FirebaseTokenModel
    {
        [DataMember]
        public string Token { get; set; }
    }
}
