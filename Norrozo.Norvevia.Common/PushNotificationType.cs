/*
 * Push notification kinds numbered from zero, so a default value is Occurred.
 */
namespace Norrozo.Norvevia.Common
{
    public enum PushNotificationType
    {
        Occurred = 0,
        Gone = 1,
        Acknowledged = 2,
        InProgress = 3
    }
}
