/*
 * Marks a single authorization key string as a serializable data contract member.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.WebApi.Messenger.Entities
{
    [DataContract]
    public class AuthorizationKeyModel
    {
        [DataMember]
        public string AuthorizationKey { get; set; }
    }
}
