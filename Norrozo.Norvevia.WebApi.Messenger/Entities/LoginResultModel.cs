/*
 * Pairs a TokenModel with a messenger Guid in one data contract, so both are serialized together
 * as a login result.
 */
using System;
using System.Runtime.Serialization;
using Norrozo.Norvevia.WebApi.Entities;

namespace Norrozo.Norvevia.WebApi.Messenger.Entities
{
    [DataContract]
    public class LoginResultModel
    {
        [DataMember]
        public TokenModel Token { get; set; }

        [DataMember]
        public Guid MessengerId { get; set; }
    }
}
