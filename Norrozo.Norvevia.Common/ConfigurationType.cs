/*
 * Enumerates configuration kinds with explicit, consecutive numeric values from ten to thirteen.
 */
namespace Norrozo.Norvevia.Common
{
    public enum ConfigurationType
    {
        AgentGuardConfig = 10,
        AgentConfig = 11,
        AgentTags = 12,
        AgentRules = 13,
    }
}
