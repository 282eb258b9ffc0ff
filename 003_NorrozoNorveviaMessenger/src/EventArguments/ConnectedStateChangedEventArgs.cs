using System;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    /// <summary>
    /// Carries the new connection state to subscribers.
    /// </summary>
    public class ConnectedStateChangedEventArgs : EventArgs
    {
        public ConnectionState ConnectionState { get; private set; }
        
        public ConnectedStateChangedEventArgs(ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }
}
