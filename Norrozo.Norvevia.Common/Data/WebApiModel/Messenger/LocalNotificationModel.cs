/*
 * Title-and-body notification content tagged with a PushNotificationType; an unset Type is zero,
 * which is Occurred.
 */
using System;
using System.Runtime.Serialization;

namespace Norrozo.Norvevia.Common.Data.WebApiModel.Messenger
{
    [DataContract]
    public class LocalNotificationModel
    {
        [DataMember]
        public PushNotificationType Type { get; set; }
        [DataMember]
        public string Title { get; set; }
        [DataMember]
        public string Body { get; set; }

    }
}
