/*
 * Serializable data contract holding an integer setup code alongside a MessengerClientType value,
 * with both members marked for serialization.
 */
using System.Runtime.Serialization;
using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.WebApi.Messenger.Entities
{
    [DataContract]
    public class SetupCodeModel
    {
        [DataMember]
        public int SetupCode { get; set; }

        [DataMember]
        public MessengerClientType MessengerClientType { get; set; }
    }
}
