/*
 * Groups shared constant values; the nested EntityIdentifier class exposes one static read-only
 * string.
 */
namespace Norrozo.Norvevia.Common
{
    public class Constants
    {
        public static class EntityIdentifier
        {
            public static readonly string DEFAULT_NORVEVIA_MESSENGER_AUTHORIZATION_KEY = "DEFAULT_NORVEVIA_MESSENGER_AUTHORIZATION_KEY";
        }
    }
}
