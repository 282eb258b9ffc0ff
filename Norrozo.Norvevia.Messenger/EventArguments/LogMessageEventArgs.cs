using System;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    /// <summary>
    /// Event arguments containing the message text of a log message.
    /// </summary>
    public class LogMessageEventArgs : EventArgs
    {
        /// <summary>
        /// The log message
        /// </summary>
        public string Message { get; private set; }

        /// <summary>
        /// Constructor of the event args.
        /// </summary>
        /// <param name="message">The log message.</param>
        public LogMessageEventArgs(string message)
        {
            // Stored as given, null included; the private setter keeps it fixed after
            // construction.
            Message = message;
        }

    }
}
