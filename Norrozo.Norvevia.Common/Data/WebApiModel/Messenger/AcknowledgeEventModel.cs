/*
 * Request pairing an occurred event's id with a receiver notification id, for acknowledging that
 * event.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class AcknowledgeEventModel
    {
        [DataMember]
        public Guid OccurredEventId { get; set; }

        [DataMember]
        public Guid ReceiverNotificationId { get; set; }
    }
}
