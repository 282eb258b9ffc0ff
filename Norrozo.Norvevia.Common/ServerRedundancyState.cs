/*
 * Redundancy states numbered from one; a default value of zero matches no member.
 */
namespace Norrozo.Norvevia.Common
{
    public enum ServerRedundancyState
    {
        RedundancyDisabled = 1,
        Active = 2,
        Inactive = 3
    }
}
