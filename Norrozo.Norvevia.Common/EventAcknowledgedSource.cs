/*
 * Enumerates acknowledgement sources; no member is zero, so a default value names none.
 */
namespace Norrozo.Norvevia.Common
{
    public enum EventAcknowledgedSource
    {
        Agent = 10,
        Sender = 11
    }
}
