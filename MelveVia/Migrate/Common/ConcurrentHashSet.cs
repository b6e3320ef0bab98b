/*
 * Wraps a HashSet<T> for use from several threads: Count and Contains share a read lock and may
 * run together, while Add, Remove and Clear take the write lock and run alone. Enumeration works
 * on a copy taken under the read lock.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace MelveVia.Migrate.Common
{
    public class ConcurrentHashSet<T> : IDisposable, IEnumerable<T>
    {
        /// <summary>
        /// SupportsRecursion lets a thread that already holds the lock enter it again, for example
        /// taking a read lock while it holds the write lock.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly HashSet<T> _hashSet = new HashSet<T>();

        public int Count
        {
            get
            {
                _lock.EnterReadLock();
                try
                {
                    return _hashSet.Count;
                }
                finally
                {
                    _lock.ExitReadLock();
                }
            }
        }

        public bool Add(T item)
        {
            _lock.EnterWriteLock();
            try
            {
                return _hashSet.Add(item);
            }
            finally
            {
                if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
        }

        public bool Contains(T item)
        {
            _lock.EnterReadLock();
            try
            {
                return _hashSet.Contains(item);
            }
            finally
            {
                if (_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }

        public bool Remove(T item)
        {
            _lock.EnterWriteLock();
            try
            {
                return _hashSet.Remove(item);
            }
            finally
            {
                if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
        }

        public void Clear()
        {
            _lock.EnterWriteLock();
            try
            {
                _hashSet.Clear();
            }
            finally
            {
                if (_lock.IsWriteLockHeld) _lock.ExitWriteLock();
            }
        }

        /// <summary>
        /// After this call, any member that takes the lock throws ObjectDisposedException.
        /// </summary>
        public void Dispose()
        {
            _lock.Dispose();
        }

        public IEnumerator<T> GetEnumerator()
        {
            _lock.EnterReadLock();
            try
            {
                // The items are copied while the lock is held, so the enumerator never touches the
                // live set; later adds and removes do not appear, and the caller iterates without
                // holding any lock.
                return new List<T>(_hashSet).GetEnumerator();
            }
            finally
            {
                if (_lock.IsReadLockHeld) _lock.ExitReadLock();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
