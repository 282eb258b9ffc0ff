/*
 * Event data for the outcome of setting a notification in progress: Guids for the occurred event,
 * the notification and the receiver notification, plus a NotificationSetInProgressResult. Every
 * property has a public setter.
 */
using System;

using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class NotificationSetInProgressResultEventArgs : EventArgs
    {
        public Guid OccurredEventId { get; set; }
        public Guid NotificationId { get; set; }
        public Guid ReceiverNotificationId { get; set; }
        public NotificationSetInProgressResult Result { get; set; }

        public NotificationSetInProgressResultEventArgs(
            Guid occurredEventId,
            Guid notificationId,
            Guid receiverNotificationId,
            NotificationSetInProgressResult result)
        {
            OccurredEventId = occurredEventId;
            NotificationId = notificationId;
            ReceiverNotificationId = receiverNotificationId;
            Result = result;
        }
    }
}
