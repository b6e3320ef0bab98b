/*
 * Three single-use integer generators, each acting as both collection and enumerator, chained so
 * ChainedSequence reads from ScaledSequence and ScaledSequence reads from DoublingSequence. An
 * instance built with state -2 is ready: GetEnumerator on the creating thread resets it to 0 and
 * returns it, and any other call gets a fresh instance. Advance runs a state machine (0 start, 1
 * after a yield, -3 while a source is open, -1 finished or busy), and Release returns the object
 * to -2 after releasing its source. ResourceStrings runs the chain to mix its key.
 */
using System.Diagnostics;

internal static class Sequences
{
    /// <summary>
    /// Endless sequence that doubles and jumps from 64 to 5: 1, 2, 4, 8, 16, 32, 5, 10, 20, 40 and
    /// so on. Since 5 times a power of two never equals 64, it keeps doubling until int overflow
    /// brings it to 0, where it stays.
    /// </summary>
    internal sealed class DoublingSequence : IItemCollection<int>, IEnumerableSource, IItemEnumerator<int>, IResourceReleaser, IEnumeratorBase
    {
        private int state;

        private int current;

        private int threadId;

        private int value;

        [DebuggerHidden]
        public DoublingSequence(int x)
        {
            // -2 marks a fresh collection and 0 an enumerator ready to start.
            state = x;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IResourceReleaser.Release()
        {
            // Resets to -2 so the creating thread can enumerate this instance again.
            state = -2;
        }

        /// <summary>
        /// Any state other than 0 or 1, such as -2 after Release, ends the sequence.
        /// </summary>
        bool IEnumeratorBase.Advance()
        {
            switch (state)
            {
                case 0:
                    state = -1;
                    value = 1;
                    break;
                case 1:
                    state = -1;
                    value += value;
                    if (value == 64)
                    {
                        value = 5;
                    }
                    break;
                default:
                    return false;
            }
            current = value;
            state = 1;
            return true;
        }

        [DebuggerHidden]
        int IItemEnumerator<int>.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        void IEnumeratorBase.RewindCursor()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumeratorBase.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        IItemEnumerator<int> IItemCollection<int>.GetEnumerator()
        {
            DoublingSequence sequence;
            // Only the creating thread can reuse the instance, and only while it is not being
            // enumerated; every other caller gets a separate enumerator.
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
            {
                sequence = new DoublingSequence(0);
            }
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IEnumerableSource.CreateEnumerator()
        {
            return ((IItemCollection<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// For a positive seed, yields seed values: first 1, and then each value is (last + previous +
    /// remaining) XOR (a constant + the latest doubling value), where remaining counts down from
    /// seed. It ends when remaining reaches 0 after decrementing, or when its source ends.
    /// </summary>
    internal sealed class ScaledSequence : IItemCollection<int>, IEnumerableSource, IItemEnumerator<int>, IResourceReleaser, IEnumeratorBase
    {
        private int state;

        private int current;

        private int threadId;

        private int remaining;

        /// <summary>
        /// Set by the creator; GetEnumerator copies it into remaining on the returned instance.
        /// </summary>
        public int seed;

        private int previous;

        private int value;

        private IItemEnumerator<int>? source;

        private int sourceValue;

        [DebuggerHidden]
        public ScaledSequence(int x)
        {
            state = x;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IResourceReleaser.Release()
        {
            // States -3 and 1 are the ones in which the source enumerator is open and must be
            // released.
            int num = state;
            if (num == -3 || num == 1)
            {
                ReleaseSource();
            }
            source = null;
            state = -2;
        }

        bool IEnumeratorBase.Advance()
        {
            // handled stays false only when an exception escapes, and the finally block then
            // releases this object and its source.
            bool handled = false;
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        previous = 0;
                        value = 1;
                        // Created with -2, so its GetEnumerator returns this same instance.
                        source = ((IItemCollection<int>)new DoublingSequence(-2)).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        // With seed 3 the yields are 1 and then values computed with remaining 2
                        // and 1; the next call reaches 0 and stops.
                        remaining--;
                        if (remaining == 0)
                        {
                            ReleaseSource();
                            handled = true;
                            return false;
                        }
                        int last = value;
                        // + binds tighter than ^, so both sums are formed before the XOR;
                        // sourceValue is the doubling value read on the previous step.
                        value = last + previous + remaining ^ -1358275320 + sourceValue;
                        previous = last;
                        break;
                    default:
                        handled = true;
                        return false;
                }
                // Each yield also advances the source, so sourceValue is ready for the next
                // computation.
                if (source!.Advance())
                {
                    sourceValue = source.CurrentValue();
                    current = value;
                    state = 1;
                    handled = true;
                    return true;
                }
                ReleaseSource();
                source = null;
                handled = true;
                return false;
            }
            finally
            {
                if (!handled)
                {
                    ((IResourceReleaser)this).Release();
                }
            }
        }

        /// <summary>
        /// Sets -1 before releasing the source, so a later Advance falls to the default case and
        /// returns false.
        /// </summary>
        private void ReleaseSource()
        {
            state = -1;
            if (source != null)
            {
                source.Release();
            }
        }

        [DebuggerHidden]
        int IItemEnumerator<int>.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        void IEnumeratorBase.RewindCursor()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumeratorBase.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        IItemEnumerator<int> IItemCollection<int>.GetEnumerator()
        {
            ScaledSequence sequence;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
            {
                sequence = new ScaledSequence(0);
            }
            // Set on whichever instance is returned, so a fresh instance still gets the caller's
            // seed.
            sequence.remaining = seed;
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IEnumerableSource.CreateEnumerator()
        {
            return ((IItemCollection<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields at most seven values, fewer if its ScaledSequence, seeded with count, ends first.
    /// Each value is the scaled value XORed with count, then XORed with one constant when its low
    /// two bits are zero, and with another when its low four bits are then zero.
    /// </summary>
    internal sealed class ChainedSequence : IItemCollection<int>, IEnumerableSource, IItemEnumerator<int>, IResourceReleaser, IEnumeratorBase
    {
        private int state;

        private int current;

        private int threadId;

        private int countValue;

        /// <summary>
        /// Set by the creator; GetEnumerator copies it into countValue, which serves both as the
        /// scaled seed and as the XOR mask.
        /// </summary>
        public int count;

        private int remaining;

        private IItemEnumerator<int>? source;

        [DebuggerHidden]
        public ChainedSequence(int x)
        {
            state = x;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [DebuggerHidden]
        void IResourceReleaser.Release()
        {
            int num = state;
            if (num == -3 || num == 1)
            {
                ReleaseSource();
            }
            source = null;
            state = -2;
        }

        bool IEnumeratorBase.Advance()
        {
            bool handled = false;
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        // Caps the output at seven values.
                        remaining = 7;
                        source = ((IItemCollection<int>)new ScaledSequence(-2)
                        {
                            seed = countValue
                        }).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        // remaining is checked before touching the source, so the eighth call ends
                        // without advancing it.
                        if (remaining == 0)
                        {
                            ReleaseSource();
                            handled = true;
                            return false;
                        }
                        break;
                    default:
                        handled = true;
                        return false;
                }
                if (source!.Advance())
                {
                    int num = source.CurrentValue() ^ countValue;
                    // The second test sees the result of the first XOR, so both constants can
                    // apply to one value.
                    if ((num & 3) == 0)
                    {
                        num ^= 2005660044;
                    }
                    remaining--;
                    // remaining was decremented before this test, so the seventh value is still
                    // returned even when the count hits 0.
                    if ((num & 0xF) == 0)
                    {
                        num ^= -1189707964;
                    }
                    current = num;
                    state = 1;
                    handled = true;
                    return true;
                }
                ReleaseSource();
                source = null;
                handled = true;
                return false;
            }
            finally
            {
                if (!handled)
                {
                    ((IResourceReleaser)this).Release();
                }
            }
        }

        private void ReleaseSource()
        {
            state = -1;
            if (source != null)
            {
                source.Release();
            }
        }

        [DebuggerHidden]
        int IItemEnumerator<int>.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        void IEnumeratorBase.RewindCursor()
        {
            throw new NotSupportedException();
        }

        [DebuggerHidden]
        object IEnumeratorBase.CurrentValue()
        {
            return current;
        }

        [DebuggerHidden]
        IItemEnumerator<int> IItemCollection<int>.GetEnumerator()
        {
            ChainedSequence sequence;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                sequence = this;
            }
            else
            {
                sequence = new ChainedSequence(0);
            }
            sequence.countValue = count;
            return sequence;
        }

        [DebuggerHidden]
        IEnumeratorBase IEnumerableSource.CreateEnumerator()
        {
            return ((IItemCollection<int>)this).GetEnumerator();
        }
    }
}
