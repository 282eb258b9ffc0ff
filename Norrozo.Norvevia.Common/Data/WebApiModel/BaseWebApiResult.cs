/*
 * Abstract base giving per-item result models a Message, without a Success flag.
 */
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public abstract class BaseWebApiResult
    {
        [DataMember]
        public ResultMessageModel Message { get; set; }
    }
}
