/*
 * Maps each PushNotificationType to a fixed label made of a two-digit prefix and the member name.
 */
using Norrozo.Norvevia.Common;

namespace Norrozo.Norvevia.Common.Helper
{
    public static class PushNotificationTypeHelper
    {
        /// <summary>
        /// Each prefix is ten times one more than the enum value, so Gone (1) maps to "20_Gone".
        /// </summary>
        public static string ToString(PushNotificationType pushNotificationType)
        {
            switch (pushNotificationType)
            {
                case PushNotificationType.Occurred:
                    return "10_Occurred";
                case PushNotificationType.Gone:
                    return "20_Gone";
                case PushNotificationType.Acknowledged:
                    return "30_Acknowledged";
                case PushNotificationType.InProgress:
                    return "40_InProgress";
                // Undefined values such as (PushNotificationType)7 return an empty string instead
                // of throwing.
                default:
                    return string.Empty;
            }
        }
    }
}
