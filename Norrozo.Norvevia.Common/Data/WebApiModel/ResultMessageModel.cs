/*
 * Message attached to web API results, pairing a key string with a description string.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class ResultMessageModel
    {
        [DataMember]
        public string Key { get; set; }

        [DataMember]
        public string Description { get; set; }
    }
}
