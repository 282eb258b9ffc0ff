/*
 * Data passed when background work starts: Argument is fixed at construction, a handler sets
 * Result, and Cancel is inherited from CancelEventArgs.
 */
using System.ComponentModel;

#pragma warning disable CS0436

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class PortableDoWorkEventArgs : CancelEventArgs
    {
        public object Result
        {
            get;
            set;
        }

        public PortableDoWorkEventArgs(object argument)
        {
            Argument = argument;
        }

        public object Argument { get; }
    }
}
