using System.Runtime.Serialization;

namespace Norrozo.Norvevia.WebApi.Entities
{
    /// <summary>
    /// The bearer token of a login; GetFullToken gives the value of the Authorization header.
    /// </summary>
    [DataContract]
    public class TokenModel
    {
        [DataMember]
        public string access_token { get; set; }

        public string GetFullToken()
        {
            return "Bearer " + access_token;
        }
    }
}
