/*
 * Outcomes of marking a notification in progress, numbered consecutively from ten.
 */
namespace Norrozo.Norvevia.Common
{
    public enum NotificationSetInProgressResult
    {
        Success = 10,
        AlreadyInProgress = 11,
        Failed = 12,
        ReceiverHasNoPermission = 13,
    }
}
