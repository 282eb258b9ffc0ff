/*
 * Carries a two-letter ISO language code string as its only data member.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class LanguageModel
    {
        [DataMember]
        public string TwoLetterIsoLanguage { get; set; }

    }
}
