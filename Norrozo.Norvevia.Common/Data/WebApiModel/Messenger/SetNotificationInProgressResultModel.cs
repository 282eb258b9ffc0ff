/*
 * Per-notification in-progress outcome: after the inherited Message, both request ids at order 10,
 * then a NotificationSetInProgressResult at order 20.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class SetNotificationInProgressResultModel : BaseWebApiResult
    {
        [DataMember(Order = 10)]
        public Guid NotificationId { get; set; }

        [DataMember(Order = 10)]
        public Guid ReceiverNotificationId { get; set; }

        [DataMember(Order = 20)]
        public NotificationSetInProgressResult Result { get; set; }
    }
}
