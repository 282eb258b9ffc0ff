/*
 * Acknowledgement outcomes: values from ten describe the event or receiver, while twenty and
 * twenty-one cover an unconnected or silent agent.
 */
namespace Norrozo.Norvevia.Common
{
    public enum EventSetAcknowledgedResult
    {
        Success = 10,
        AlreadyAcknowledged = 11,
        NotToAcknowledge = 12,
        Failed = 13,
        ReceiverHasNoPermission = 14,

        AgentNotConnected = 20,
        NoResponse = 21
    }
}
