/*
 * Declares MessageLevel, an enum with no named values.
 */
namespace Norrozo.Norvevia.Messenger
{
    public enum MessageLevel
    {
    }
}
