/*
 * Event data for a state update of one receiver notification, named by Guids for the occurred
 * event, the notification and the receiver notification. The constructor copies its twelve
 * arguments one to one. The gone, acknowledged and in-progress states each carry a flag and a
 * time, the latter two add a receiver name, and acknowledgement also carries its source.
 */
using System;

using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class EventUpdateEventArgs : EventArgs
    {
        public Guid OccurredEventId { get; set; }
        public Guid NotificationId { get; set; }
        public Guid ReceiverNotificationId { get; set; }
        /// <summary>
        /// The flags, times and acknowledgement source are nullable, so one update can carry any of
        /// the three states without values for the others. Handlers must check HasValue before
        /// reading them.
        /// </summary>
        public bool? HasGone { get; set; }
        public DateTime? HasGoneTime { get; set; }
        public bool? HasAcknowledged { get; set; }
        public DateTime? HasAcknowledgedTime { get; set; }
        public EventAcknowledgedSource? HasAcknowledgedSource { get; set; }
        public string HasAcknowledgedReceiverName { get; set; }
        public bool? InProgress { get; set; }
        public DateTime? InProgressTime { get; set; }
        public string InProgressReceiverName { get; set; }

        public EventUpdateEventArgs(
            Guid occurredEventId,
            Guid notificationId,
            Guid receiverNotificationId,
            bool? hasGone,
            DateTime? hasGoneTime,
            bool? hasAcknowledged,
            DateTime? hasAcknowledgedTime,
            EventAcknowledgedSource? hasAcknowledgedSource,
            string hasAcknowledgedReceiverName,
            bool? inProgress,
            DateTime? inProgressTime,
            string inProgressReceiverName)
        {
            OccurredEventId = occurredEventId;
            NotificationId = notificationId;
            ReceiverNotificationId = receiverNotificationId;
            HasGone = hasGone;
            HasGoneTime = hasGoneTime;
            HasAcknowledged = hasAcknowledged;
            HasAcknowledgedTime = hasAcknowledgedTime;
            HasAcknowledgedSource = hasAcknowledgedSource;
            HasAcknowledgedReceiverName = hasAcknowledgedReceiverName;
            InProgress = inProgress;
            InProgressTime = inProgressTime;
            InProgressReceiverName = inProgressReceiverName;
        }
    }
}
