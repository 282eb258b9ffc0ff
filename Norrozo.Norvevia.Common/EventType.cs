/*
 * Enumerates event kinds; Value and Alarm are consecutive, and Rule is twenty.
 */
namespace Norrozo.Norvevia.Common
{
    public enum EventType
    {
        Value = 10,
        Alarm = 11,
        Rule = 20
    }
}
