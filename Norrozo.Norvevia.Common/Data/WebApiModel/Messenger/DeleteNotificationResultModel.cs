/*
 * Per-notification deletion outcome: after the inherited Message, the notification id at order 10,
 * then a Boolean Result at order 20.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class DeleteNotificationResultModel : BaseWebApiResult
    {
        [DataMember(Order = 10)]
        public Guid NotificationId { get; set; }

        [DataMember(Order = 20)]
        public Boolean Result { get; set; }
    }
}
