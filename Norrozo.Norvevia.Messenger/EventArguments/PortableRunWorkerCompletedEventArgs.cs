/*
 * Completion data that adds a get-only Result to PortableAsyncCompletedEventArgs. Its constructor
 * always passes null as UserState.
 */
using System;

#pragma warning disable CS0436

namespace Norrozo.Norvevia.Messenger.EventArguments
{
    public class PortableRunWorkerCompletedEventArgs : PortableAsyncCompletedEventArgs
    {
        public object Result { get; }

        public PortableRunWorkerCompletedEventArgs(object result, Exception error, bool cancelled)
            : base(error, cancelled, null)
        {
            Result = result;
        }
    }
}
