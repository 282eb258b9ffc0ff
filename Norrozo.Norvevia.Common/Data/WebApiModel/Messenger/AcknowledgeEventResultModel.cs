/*
 * Per-event acknowledgement outcome echoing both request ids. The inherited Message serializes
 * first, then both ids at order 10 in alphabetical order, then Result at order 20.
 */
using System;
using System.Runtime.Serialization;
using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class AcknowledgeEventResultModel : BaseWebApiResult
    {
        [DataMember(Order = 10)]
        public Guid OccurredEventId { get; set; }

        [DataMember(Order = 10)]
        public Guid ReceiverNotificationId { get; set; }

        [DataMember(Order = 20)]
        public EventSetAcknowledgedResult Result { get; set; }
    }
}
