using System;
using System.Threading;

namespace Aml.Editor.Util
{
    /// <summary>
    /// Removes the synchronization context of the current thread until the returned scope is
    /// disposed, so that a thread blocking on an async call does not wait for continuations that
    /// are queued to itself.
    /// </summary>
    public static class NoSynchronizationContextScope
    {
        public static DisposableSynchronizationContext Enter()
        {
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            return new DisposableSynchronizationContext(context);
        }

        /// <summary>
        /// Puts the synchronization context that was removed back when disposed.
        /// </summary>
        public readonly struct DisposableSynchronizationContext : IDisposable
        {
            private readonly SynchronizationContext _synchronizationContext;

            public DisposableSynchronizationContext(SynchronizationContext synchronizationContext)
            {
                _synchronizationContext = synchronizationContext;
            }

            public void Dispose()
            {
                SynchronizationContext.SetSynchronizationContext(_synchronizationContext);
            }
        }
    }
}
