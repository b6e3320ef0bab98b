/*
 * Three hand-written iterator state machines that yield integer sequences, which StringResolver
 * folds into its key through XorSequence. Each shares one state protocol: -2 means created but not
 * started, 0 means ready, 1 means a value is current, -1 means running or finished, and -3 means
 * an inner enumerator is open. GetEnumerator reuses the instance only while it is at -2 and on its
 * creating thread; otherwise it returns a fresh instance.
 */
using System.Diagnostics;
using System.Threading;

namespace MelveVia.Migrate.Migration.Box;

internal static class SequenceGenerators
{
    /// <summary>
    /// Yields 1, 2, 4, 8, 16, 32, then 5, 10, 20, 40 and so on; the 64 check fires only once, and
    /// the sequence never ends by itself.
    /// </summary>
    internal sealed class DoublingSequence : IIterable<int>, IEnumeratorProvider, ITypedEnumerator<int>, IRefreshable, IEnumerator
    {
        private int _state;

        private int _current;

        private int _initialThreadId;

        private int _value;

        [DebuggerHidden]
        public DoublingSequence(int state)
        {
            _state = state;
            _initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IRefreshable.Dispose()
        {
            _state = -2;
        }

        bool IEnumerator.MoveNext()
        {
            // Any state other than 0 or 1 returns false, including a fresh -2 instance that was
            // never passed through GetEnumerator.
            switch (_state)
            {
                case 0:
                    _state = -1;
                    _value = 1;
                    break;
                case 1:
                    _state = -1;
                    _value += _value;
                    if (_value == 64)
                    {
                        _value = 5;
                    }

                    break;
                default:
                    return false;
            }

            _current = _value;
            _state = 1;
            return true;
        }

        [DebuggerHidden]
        int ITypedEnumerator<int>.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            // Restarting is not supported; a new pass needs GetEnumerator.
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumerator.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        ITypedEnumerator<int> IIterable<int>.GetEnumerator()
        {
            DoublingSequence enumerator;
            // The first call from the creating thread switches the instance to 0 and returns it;
            // later calls or other threads get a new instance, so two enumerations never share
            // state.
            if (_state == -2 && _initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                _state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new DoublingSequence(0);
            }

            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumeratorProvider.GetCursor()
        {
            return ((IIterable<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields a Fibonacci-like recurrence mixed with DoublingSequence values; the first value is
    /// always 1, and Limit caps the count.
    /// </summary>
    internal sealed class MixedSequence : IIterable<int>, IEnumeratorProvider, ITypedEnumerator<int>, IRefreshable, IEnumerator
    {
        private int _state;

        private int _current;

        private int _initialThreadId;

        private int _remaining;

        /// <summary>
        /// Copied into _remaining by GetEnumerator, so set it before enumerating; with Limit 3
        /// three values come out, while zero or below never counts down to the stop.
        /// </summary>
        public int Limit;

        private int _previous;

        private int _next;

        private ITypedEnumerator<int> _inner;

        private int _innerValue;

        [DebuggerHidden]
        public MixedSequence(int state)
        {
            _state = state;
            _initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IRefreshable.Dispose()
        {
            int state = _state;
            if (state == -3 || state == 1)
            {
                ReleaseInner();
            }

            _inner = null;
            _state = -2;
        }

        bool IEnumerator.MoveNext()
        {
            bool completed = false;
            try
            {
                switch (_state)
                {
                    case 0:
                        _state = -1;
                        _previous = 0;
                        _next = 1;
                        // Created at -2 on this thread, so GetEnumerator hands back that same
                        // instance, switched to 0.
                        _inner = ((IIterable<int>)new DoublingSequence(-2)).GetEnumerator();
                        _state = -3;
                        break;
                    case 1:
                        _state = -3;
                        // The countdown happens before computing the next value, so Limit 1 yields
                        // only the initial 1.
                        _remaining = _remaining - 1;
                        if (_remaining == 0)
                        {
                            ReleaseInner();
                            completed = true;
                            return false;
                        }

                        int last = _next;
                        // Because + binds before ^, this is (last + _previous + _remaining) ^
                        // (-1358275320 + _innerValue), using the inner value fetched on the
                        // previous step.
                        _next = last + _previous + _remaining ^ -1358275320 + _innerValue;
                        _previous = last;
                        break;
                    default:
                        completed = true;
                        return false;
                }

                if (_inner.MoveNext())
                {
                    _innerValue = _inner.Current();
                    _current = _next;
                    _state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                _inner = null;
                completed = true;
                return false;
            }
            finally
            {
                // Only an exception leaves completed false, and it then disposes the inner
                // enumerator.
                if (!completed)
                {
                    ((IRefreshable)this).Dispose();
                }
            }
        }

        /// <summary>
        /// Marks the machine finished before disposing the inner enumerator, so later MoveNext
        /// calls return false.
        /// </summary>
        private void ReleaseInner()
        {
            _state = -1;
            if (_inner != null)
            {
                _inner.Dispose();
            }
        }

        [DebuggerHidden]
        int ITypedEnumerator<int>.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumerator.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        ITypedEnumerator<int> IIterable<int>.GetEnumerator()
        {
            MixedSequence enumerator;
            if (_state == -2 && _initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                _state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new MixedSequence(0);
            }

            // Runs on both the reused and the new instance, so either one counts down from the
            // current Limit.
            enumerator._remaining = Limit;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumeratorProvider.GetCursor()
        {
            return ((IIterable<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields at most seven values, each taken from a MixedSequence limited by the seed, XORed with
    /// the seed, and then adjusted by constant XORs chosen by its low bits.
    /// </summary>
    internal sealed class XorSequence : IIterable<int>, IEnumeratorProvider, ITypedEnumerator<int>, IRefreshable, IEnumerator
    {
        private int _state;

        private int _current;

        private int _initialThreadId;

        private int _seed;

        /// <summary>
        /// Copied into _seed by GetEnumerator, where it acts both as the XOR mask and as the inner
        /// sequence's Limit.
        /// </summary>
        public int Seed;

        private int _remaining;

        private ITypedEnumerator<int> _inner;

        [DebuggerHidden]
        public XorSequence(int state)
        {
            _state = state;
            _initialThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IRefreshable.Dispose()
        {
            int state = _state;
            if (state == -3 || state == 1)
            {
                ReleaseInner();
            }

            _inner = null;
            _state = -2;
        }

        bool IEnumerator.MoveNext()
        {
            bool completed = false;
            try
            {
                switch (_state)
                {
                    case 0:
                        _state = -1;
                        // Allows seven values; the eighth call sees zero and ends, and the
                        // sequence ends earlier if the inner one runs out first.
                        _remaining = 7;
                        MixedSequence inner = new MixedSequence(-2);
                        inner.Limit = _seed;
                        _inner = ((IIterable<int>)inner).GetEnumerator();
                        _state = -3;
                        break;
                    case 1:
                        _state = -3;
                        if (_remaining == 0)
                        {
                            ReleaseInner();
                            completed = true;
                            return false;
                        }

                        break;
                    default:
                        completed = true;
                        return false;
                }

                if (_inner.MoveNext())
                {
                    int value = _inner.Current() ^ _seed;
                    // Values with the low two bits clear get one XOR; the low-four-bits test then
                    // sees the result of that XOR.
                    if ((value & 3) == 0)
                    {
                        value = value ^ 2005660044;
                    }

                    _remaining = _remaining - 1;
                    if ((value & 15) == 0)
                    {
                        value = value ^ -1189707964;
                    }

                    _current = value;
                    _state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                _inner = null;
                completed = true;
                return false;
            }
            finally
            {
                if (!completed)
                {
                    ((IRefreshable)this).Dispose();
                }
            }
        }

        private void ReleaseInner()
        {
            _state = -1;
            if (_inner != null)
            {
                _inner.Dispose();
            }
        }

        [DebuggerHidden]
        int ITypedEnumerator<int>.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        void IEnumerator.Reset()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumerator.Current()
        {
            return _current;
        }

        [DebuggerHidden]
        ITypedEnumerator<int> IIterable<int>.GetEnumerator()
        {
            XorSequence enumerator;
            if (_state == -2 && _initialThreadId == Thread.CurrentThread.ManagedThreadId)
            {
                _state = 0;
                enumerator = this;
            }
            else
            {
                enumerator = new XorSequence(0);
            }

            // The seed is copied per enumerator, so changing Seed later does not affect a pass
            // already in progress.
            enumerator._seed = Seed;
            return enumerator;
        }

        [DebuggerHidden]
        IEnumerator IEnumeratorProvider.GetCursor()
        {
            return ((IIterable<int>)this).GetEnumerator();
        }
    }
}
