/*
 * Declares a messenger client contract with two change events, notification and server redundancy,
 * whose handlers receive only the sender and no event data.
 */
namespace Norrozo.Norvevia.WebApi.Messenger.Services
{
    public delegate void MessengerEventHandler(object sender);

    public interface ISignalRMessengerClient
    {
        event MessengerEventHandler NotificationChanged;

        event MessengerEventHandler ServerRedundancyChanged;
    }
}
