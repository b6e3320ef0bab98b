namespace MelveVia.Migrate.Migration.Core
{
    using System;
    using System.Threading;

    using MelveVia.Migrate.Common;

    using NLog;

    /// <summary>
    /// The global lock base.
    /// </summary>
    public class GlobalLock : IDisposable
    {
        /// <summary>
        /// The _origin id.
        /// </summary>
        protected readonly string OriginId;

        /// <summary>
        /// The _mutex.
        /// </summary>
        private readonly Mutex mutex;

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalLock"/> class.
        /// </summary>
        /// <param name="originId">
        /// The origin Id.
        /// </param>
        /// <param name="mutex">
        /// The mutex.
        /// </param>
        public GlobalLock(string originId, Mutex mutex)
        {
            this.OriginId = originId;
            this.mutex = mutex;
        }

        /// <summary>
        ///     The logger.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(GlobalLock));

        /// <summary>
        /// The dispose.
        /// </summary>
        public virtual void Dispose()
        {
            // A null mutex makes disposal a no-op.
            if (this.mutex != null)
            {
                try
                {
                    Logger.Trace("Releasing the mutex {0}", this.OriginId);
                    // ReleaseMutex throws if the calling thread does not own the mutex, so dispose
                    // on the thread that acquired the lock; the finally still disposes the handle.
                    this.mutex.ReleaseMutex();
                }
                finally
                {
                    this.mutex.Dispose();
                }
            }
        }
    }
}
