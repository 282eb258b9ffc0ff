/*
 * Enumerates messenger client platforms; Unknown is zero and so the default value.
 */
namespace Norrozo.Norvevia.Common
{
    public enum MessengerClientType
    {
        Unknown = 0,
        Android = 10,
        Desktop = 11,
        iOS = 12,
        AndroidFirebase = 13,
        iOSFirebase = 14
    }
}
