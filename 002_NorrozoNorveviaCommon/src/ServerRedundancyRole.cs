namespace Norrozo.Norvevia.Common
{
    /// <summary>
    /// No zero member, so a default-initialized value matches neither role.
    /// </summary>
    public enum ServerRedundancyRole
    {
        Primary = 1,
        Backup = 2
    }
}
