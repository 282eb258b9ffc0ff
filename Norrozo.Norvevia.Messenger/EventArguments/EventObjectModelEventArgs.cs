/*
 * Event data that wraps one NotificationEntityModel. It is set once in the constructor and is
 * read-only to handlers because its setter is private.
 */
using System;

using Norrozo.Norvevia.Messenger.EnitityModel;

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class EventObjectModelEventArgs : EventArgs
    {
        public NotificationEntityModel EventObjectModel { get; private set; }

        public EventObjectModelEventArgs(NotificationEntityModel eventObjectModel)
        {
            EventObjectModel = eventObjectModel;
        }
    }
}
