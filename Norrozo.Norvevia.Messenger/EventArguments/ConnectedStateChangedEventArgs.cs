/*
 * Event data carrying a Client.ConnectionState value, which is set once in the constructor because
 * its setter is private.
 */
using System;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class ConnectedStateChangedEventArgs : EventArgs
    {
        public Client.ConnectionState ConnectionState { get; private set; }
        
        public ConnectedStateChangedEventArgs(Client.ConnectionState connectionState)
        {
            ConnectionState = connectionState;
        }
    }
}
