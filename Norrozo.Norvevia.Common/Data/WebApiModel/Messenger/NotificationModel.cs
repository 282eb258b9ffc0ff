/*
 * Full state of one notification: the redundancy role of the sending server, the event,
 * notification and receiver ids, occurrence time, agent, item name and message, and a test flag.
 * Three status stages (gone, acknowledged and in progress) each pair a flag with a nullable time.
 * The acknowledged stage also records its source and a receiver name, and the in-progress stage
 * records a receiver name.
 */
using System;
using System.Runtime.Serialization;
using Norrozo.Norvevia.Common.Data;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class NotificationModel
    {
        /// <summary>
        /// Holds Undefined when the sender never sets it.
        /// </summary>
        [DataMember]
        public ServerRedundancyRole NorveviaServerSource { get; set; }
        [DataMember]
        public Guid OccurredEventId { get; set; }

        [DataMember]
        public Guid NotificationId { get; set; }

        [DataMember]
        public Guid ReceiverNotificationId { get; set; }

        [DataMember]
        public DateTime EventOccurredTime { get; set; }

        [DataMember]
        public Guid AgentId { get; set; }

        [DataMember]
        public string Itemname { get; set; }
        [DataMember]
        public string Message { get; set; }

        [DataMember]
        public Boolean HasGone { get; set; }
        [DataMember]
        public DateTime? HasGoneTime { get; set; }

        [DataMember]
        public Boolean HasAcknowledged { get; set; }
        [DataMember]
        public DateTime? HasAcknowledgedTime { get; set; }
        /// <summary>
        /// EventAcknowledgedSource has no zero member, so null, not a default value, stands for no
        /// source.
        /// </summary>
        [DataMember]
        public EventAcknowledgedSource? HasAcknowledgedSource { get; set; }
        [DataMember]
        public string HasAcknowledgedReceiverName { get; set; }

        [DataMember]
        public Boolean InProgress { get; set; }
        [DataMember]
        public DateTime? InProgressTime { get; set; }
        [DataMember]
        public string InProgressReceiverName { get; set; }
        [DataMember]
        public bool IsTestMessage { get; set; }
    }
}
