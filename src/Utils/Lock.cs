using System;
using System.Threading;

namespace Google.Hpe.Utils
{
    public static class Lock
    {
        /// <summary>
        /// Takes the lock of <paramref name="obj"/> and releases it when the result is disposed.
        /// </summary>
        public static IDisposable On(object obj)
        {
            // Enter before building the Releaser; each Dispose exits once, so a second Dispose or
            // one on another thread throws SynchronizationLockException.
            Monitor.Enter(obj);
            return new Releaser(obj);
        }

        private sealed class Releaser : IDisposable
        {
            private readonly object _obj;

            public Releaser(object obj)
            {
                _obj = obj;
            }

            public void Dispose()
            {
                Monitor.Exit(_obj);
            }
        }
    }
}
