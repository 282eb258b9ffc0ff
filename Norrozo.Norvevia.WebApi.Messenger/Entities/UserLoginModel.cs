/*
 * The login request body for DataContract serialization: username, password, and whether to log in
 * through Active Directory.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.WebApi.Entities
{
    [DataContract]
    public class UserLoginModel
    {
        [DataMember]
        public string Username { get; set; }

        [DataMember]
        public string Password { get; set; }

        [DataMember]
        public bool UseActiveDirectoryLogin { get; set; }
    }
}
