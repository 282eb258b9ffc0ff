/*
 * Generic envelope for web API responses that return many per-item results, plus an overall
 * Success flag and Message.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel
{
    [DataContract]
    public class BaseWebApiResultsModel<TResult>
    {
        /// <summary>
        /// DataContractSerializer skips constructors, so deserialized instances get Results only
        /// from the payload.
        /// </summary>
        public BaseWebApiResultsModel()
        {
            Results = new List<TResult>();
        }

        [DataMember]
        public List<TResult> Results { get; set; }
        [DataMember]
        public bool Success { get; set; }
        [DataMember]
        public ResultMessageModel Message { get; set; }
    }

}
