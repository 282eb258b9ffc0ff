/*
 * Implements the Firebase push plugin's callbacks for errors, opened notifications and received
 * data; each one ignores its input.
 */
using System.Collections.Generic;
using Plugin.FirebasePushNotification.Abstractions;

namespace Norrozo.Norvevia.Messenger.Droid
{
    public class PushNotificationHandler : IPushNotificationHandler
    {
        public void OnError(string error)
        {
        }

        public void OnOpened(NotificationResponse response)
        {
        }

        public void OnReceived(IDictionary<string, object> parameters)
        {
        }
    }
}
