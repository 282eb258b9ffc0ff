/*
 * Event data for the outcome of marking an occurred event acknowledged: three Guids name the
 * occurred event, the notification and the receiver notification, and an
 * EventSetAcknowledgedResult holds the outcome. All four properties have public setters, so
 * handlers can change them after construction.
 */
using System;

using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class EventSetAcknowledgedResultEventArgs : EventArgs
    {
        public Guid OccurredEventId { get; set; }
        public Guid NotificationId { get; set; }
        public Guid ReceiverNotificationId { get; set; }
        public EventSetAcknowledgedResult Result { get; set; }

        public EventSetAcknowledgedResultEventArgs(
            Guid occurredEventId,
            Guid notificationId,
            Guid receiverNotificationId,
            EventSetAcknowledgedResult result)
        {
            OccurredEventId = occurredEventId;
            NotificationId = notificationId;
            ReceiverNotificationId = receiverNotificationId;
            Result = result;
        }
    }
}
