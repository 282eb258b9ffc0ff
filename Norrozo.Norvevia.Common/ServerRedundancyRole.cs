namespace Norrozo.Norvevia.Common
{
    /// <summary>
    /// Undefined (zero) is a default-initialized value and means no role.
    /// </summary>
    public enum ServerRedundancyRole
    {
        Undefined = 0,
        Primary = 1,
        Backup = 2
    }
}
