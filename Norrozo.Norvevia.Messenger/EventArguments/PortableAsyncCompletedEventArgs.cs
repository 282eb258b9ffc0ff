/*
 * Completion data for an asynchronous operation: an error, a cancelled flag and caller state. All
 * three are get-only, so the parameterless constructor leaves them null, false and null.
 */
using System;

#pragma warning disable CS0108, CS0436

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class PortableAsyncCompletedEventArgs : EventArgs
    {
        public PortableAsyncCompletedEventArgs()
        {
        }

        public PortableAsyncCompletedEventArgs(Exception error, bool cancelled, object userState)
        {
            Error = error;
            Cancelled = cancelled;
            UserState = userState;
        }

        public bool Cancelled { get; }

        public Exception Error { get; }

        public object UserState { get; }
    }
}
