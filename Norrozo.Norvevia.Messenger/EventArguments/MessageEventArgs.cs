/*
 * Event data pairing a message text with a MessageLevel from the shared constants. Both are set
 * once in the constructor and are read-only afterwards.
 */
using System;

using static Norrozo.Norvevia.Common.Constants;

using Plugin.LocalNotification;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class MessageEventArgs : EventArgs
    {
        public string Message { get; private set; }
        public MessageLevel Level { get; private set; }

        public MessageEventArgs(string message, MessageLevel level)
        {
            Message = message;
            Level = level;
        }
    }
}
