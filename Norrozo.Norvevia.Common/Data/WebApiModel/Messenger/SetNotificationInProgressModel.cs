/*
 * Request naming a notification and a receiver notification id, for marking that notification as
 * in progress.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class SetNotificationInProgressModel
    {
        [DataMember]
        public Guid NotificationId { get; set; }

        [DataMember]
        public Guid ReceiverNotificationId { get; set; }
    }
}
