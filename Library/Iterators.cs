/*
 * Three single-pass integer sequences chained together: NestedSequenceIterator reads from
 * AccumulatingIterator, which reads from DoublingIterator, and StringTable folds the outer output
 * into a key. Each class is both the sequence and its own cursor. State -2 marks a fresh sequence,
 * 0 a cursor not yet started, 1 a cursor paused after a yield, -3 a cursor holding a live inner
 * cursor, and -1 one that is running or finished. GetEnumerator returns the same object on its
 * creating thread the first time and a new one otherwise. Release must be called so the inner
 * cursor chain is released too.
 */
using System;
using System.Threading;

internal static class Iterators
{
    /// <summary>
    /// Yields at most seven values, each an AccumulatingIterator value XORed with length and then
    /// possibly XORed with two constants chosen by its low bits. It stops early if the inner
    /// sequence ends first.
    /// </summary>
    internal sealed class NestedSequenceIterator : ISequence<int>, ISequenceSource, ICursor<int>, IReleasable, IPlainCursor
    {
        private int state;

        private int current;

        private int threadId;

        /// <summary>
        /// Copy of Length taken in GetEnumerator, so changing Length afterwards does not affect a
        /// cursor already handed out.
        /// </summary>
        private int length;

        public int Length;

        /// <summary>
        /// Yields still allowed; set to 7 on start and checked on the call after each yield.
        /// </summary>
        private int remaining;

        private ICursor<int> inner;

        [System.Diagnostics.DebuggerHidden]
        public NestedSequenceIterator(int initialState)
        {
            state = initialState;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [System.Diagnostics.DebuggerHidden]
        void IReleasable.Release()
        {
            int num = state;
            if (num == -3 || num == 1)
                ReleaseInner();

            inner = null;
            state = -2;
        }

        /// <summary>
        /// Case 0 builds the inner cursor and falls through to pull from it; case 1 resumes after a
        /// yield. After the seventh yield remaining is 0, so the eighth call releases the inner
        /// cursor and returns false.
        /// </summary>
        bool IPlainCursor.MoveNext()
        {
            bool completed = false;
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        remaining = 7;
                        var source = new AccumulatingIterator(-2);
                        source.Length = length;
                        inner = ((ISequence<int>)source).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        if (remaining == 0)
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

                if (inner.MoveNext())
                {
                    int value = inner.ReadCurrent() ^ length;
                    // The second test reads value after the first XOR, so both XORs can apply to
                    // the same value.
                    if ((value & 3) == 0)
                        value ^= 2005660044;
                    remaining = remaining - 1;
                    if ((value & 15) == 0)
                        value ^= -1189707964;
                    current = value;
                    state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                inner = null;
                completed = true;
                return false;
            }
            finally
            {
                // completed stays false only when an exception escapes, and then the cursor
                // releases itself so the inner chain is not left open.
                if (!completed)
                    ((IReleasable)this).Release();
            }
        }

        private void ReleaseInner()
        {
            // Setting -1 first means a later Release skips the inner cursor instead of releasing
            // it again.
            state = -1;
            if (inner != null)
                inner.Release();
        }

        [System.Diagnostics.DebuggerHidden]
        int ICursor<int>.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        void IPlainCursor.Reset()
        {
            // Single pass only: a new enumeration must come from GetEnumerator.
            throw new NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IPlainCursor.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        ICursor<int> ISequence<int>.GetEnumerator()
        {
            NestedSequenceIterator cursor;
            // Reuse happens only when this object is still a fresh sequence and the caller is the
            // thread that built it; otherwise a new cursor in state 0 is made, so a second
            // enumeration gets its own state.
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                cursor = this;
            }
            else
                cursor = new NestedSequenceIterator(0);
            // Length is copied even onto the reused object.
            cursor.length = Length;
            return cursor;
        }

        [System.Diagnostics.DebuggerHidden]
        IPlainCursor ISequenceSource.CreateCursor()
        {
            return ((ISequence<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Endless sequence that starts at 1 and doubles, except that 64 is replaced by 5: 1, 2, 4, 8,
    /// 16, 32, 5, 10, 20, 40, 80 and so on. MoveNext returns false only outside states 0 and 1, as
    /// after Release.
    /// </summary>
    internal sealed class DoublingIterator : ISequence<int>, ISequenceSource, ICursor<int>, IReleasable, IPlainCursor
    {
        private int state;

        private int current;

        private int threadId;

        private int value;

        [System.Diagnostics.DebuggerHidden]
        public DoublingIterator(int initialState)
        {
            state = initialState;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [System.Diagnostics.DebuggerHidden]
        void IReleasable.Release()
        {
            // Holds no inner cursor, so releasing only returns it to state -2.
            state = -2;
        }

        bool IPlainCursor.MoveNext()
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
                    // From 5 on, every value is 5 times a power of two, which cannot equal 64, so
                    // this replacement happens once.
                    if (value == 64)
                        value = 5;
                    break;
                default:
                    return false;
            }

            current = value;
            state = 1;
            return true;
        }

        [System.Diagnostics.DebuggerHidden]
        int ICursor<int>.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        void IPlainCursor.Reset()
        {
            throw new NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IPlainCursor.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        ICursor<int> ISequence<int>.GetEnumerator()
        {
            DoublingIterator cursor;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                cursor = this;
            }
            else
                cursor = new DoublingIterator(0);
            return cursor;
        }

        [System.Diagnostics.DebuggerHidden]
        IPlainCursor ISequenceSource.CreateCursor()
        {
            return ((ISequence<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields Length values when Length is at least 1, drawing one DoublingIterator value per
    /// yield. The first value is 1. Each later value mixes the last value, the one before it, the
    /// remaining count and the inner value read on the step before.
    /// </summary>
    internal sealed class AccumulatingIterator : ISequence<int>, ISequenceSource, ICursor<int>, IReleasable, IPlainCursor
    {
        private int state;

        private int current;

        private int threadId;

        /// <summary>
        /// Set from Length in GetEnumerator and decremented before the check on each resume. With
        /// Length 3, values are yielded with remaining at 3, 2 and 1, and the call that brings it
        /// to 0 returns false.
        /// </summary>
        private int remaining;

        public int Length;

        /// <summary>
        /// The value yielded before the current one; starts at 0.
        /// </summary>
        private int previous;

        private int value;

        private ICursor<int> inner;

        /// <summary>
        /// Inner value read at the last yield. Because it feeds the next step's formula, yield n
        /// depends on the inner value from yield n-1.
        /// </summary>
        private int innerValue;

        [System.Diagnostics.DebuggerHidden]
        public AccumulatingIterator(int initialState)
        {
            state = initialState;
            threadId = Thread.CurrentThread.ManagedThreadId;
        }

        [System.Diagnostics.DebuggerHidden]
        void IReleasable.Release()
        {
            int num = state;
            if (num == -3 || num == 1)
                ReleaseInner();

            inner = null;
            state = -2;
        }

        bool IPlainCursor.MoveNext()
        {
            bool completed = false;
            try
            {
                switch (state)
                {
                    case 0:
                        state = -1;
                        previous = 0;
                        value = 1;
                        inner = ((ISequence<int>)new DoublingIterator(-2)).GetEnumerator();
                        state = -3;
                        break;
                    case 1:
                        state = -3;
                        remaining = remaining - 1;
                        if (remaining == 0)
                        {
                            ReleaseInner();
                            completed = true;
                            return false;
                        }

                        int last = value;
                        // + binds tighter than ^, so this is (last + previous + remaining) XOR
                        // (constant + innerValue).
                        value = last + previous + remaining ^ -1358275320 + innerValue;
                        previous = last;
                        break;
                    default:
                        completed = true;
                        return false;
                }

                // Every yield, including the first, also needs an inner value. DoublingIterator
                // does not run out, so remaining decides the count.
                if (inner.MoveNext())
                {
                    innerValue = inner.ReadCurrent();
                    current = value;
                    state = 1;
                    completed = true;
                    return true;
                }

                ReleaseInner();
                inner = null;
                completed = true;
                return false;
            }
            finally
            {
                if (!completed)
                {
                    ((IReleasable)this).Release();
                }
            }
        }

        private void ReleaseInner()
        {
            state = -1;
            if (inner != null)
                inner.Release();
        }

        [System.Diagnostics.DebuggerHidden]
        int ICursor<int>.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        void IPlainCursor.Reset()
        {
            throw new NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IPlainCursor.ReadCurrent() => current;

        [System.Diagnostics.DebuggerHidden]
        ICursor<int> ISequence<int>.GetEnumerator()
        {
            AccumulatingIterator cursor;
            if (state == -2 && threadId == Thread.CurrentThread.ManagedThreadId)
            {
                state = 0;
                cursor = this;
            }
            else
                cursor = new AccumulatingIterator(0);
            // Only the cursor's counter receives Length; the sequence object's Length is not read
            // again.
            cursor.remaining = Length;
            return cursor;
        }

        [System.Diagnostics.DebuggerHidden]
        IPlainCursor ISequenceSource.CreateCursor()
        {
            return ((ISequence<int>)this).GetEnumerator();
        }
    }
}
