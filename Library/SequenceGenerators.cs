/// <summary>
/// Three chained integer iterators, each both enumerable and enumerator. DoublingIterator yields an
/// endless doubling sequence, RunningTotalIterator turns it into Count values, and MaskedIterator
/// XORs those with its mask and yields at most seven. GetEnumerator copies the public parameter
/// into the enumerator it returns, and reuses the same instance only when it is in state -2 on the
/// creating thread. State -2 means released or not yet enumerated, 0 ready to start, -3 running
/// with an inner enumerator open, 1 suspended after a yield, and -1 running or finished.
/// </summary>
internal static class SequenceGenerators
{
    /// <summary>
    /// For Count of 1 or more it yields Count values: first 1, then the sum of the last two values
    /// and the remaining count, XORed with a fixed value plus the previous doubling term. For Count
    /// of 0 or below, remaining never counts down to zero until it wraps around.
    /// </summary>
    internal sealed class RunningTotalIterator : ITypedEnumerable<int>, IUntypedEnumerable, ITypedEnumerator<int>, IReleasable, IUntypedEnumerator
    {
        private int state;
        private int current;
        private int threadId;
        private int remaining;

        /// <summary>
        /// Copied into remaining by GetEnumerator, so it must be set before enumerating.
        /// </summary>
        public int Count;

        private int previous;
        private int value;
        private ITypedEnumerator<int> inner;
        private int innerValue;

        /// <summary>
        /// Records the creating thread so GetEnumerator hands this instance out only on that
        /// thread.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        public RunningTotalIterator(int state)
        {
            this.state = state;
            this.threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Releases the inner enumerator only in states -3 and 1, where one is open, then returns
        /// to -2 so this instance can be enumerated again on its thread.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void IReleasable.ReleaseResources()
        {
            int currentState = this.state;
            if (currentState == -3 || currentState == 1)
            {
                try
                {
                }
                finally
                {
                    this.ReleaseInner();
                }
            }
            this.inner = null;
            this.state = -2;
        }

        /// <summary>
        /// State 0 opens the doubling enumerator and state 1 computes the next value; both then
        /// advance the inner enumerator and yield only if it did. An exception before completed is
        /// set is followed by a full release in the finally.
        /// </summary>
        bool IUntypedEnumerator.AdvanceNext()
        {
            bool completed = false;
            try
            {
                switch (this.state)
                {
                case 0:
                    this.state = -1;
                    this.previous = 0;
                    this.value = 1;
                    this.inner = ((ITypedEnumerable<int>)new SequenceGenerators.DoublingIterator(-2)).GetEnumerator();
                    this.state = -3;
                    break;
                case 1:
                    this.state = -3;
                    // The first value is yielded with no decrement, so Count = 1 yields only 1 and
                    // Count = 3 yields three values.
                    this.remaining = this.remaining - 1;
                    if (this.remaining == 0)
                    {
                        this.ReleaseInner();
                        completed = true;
                        return false;
                    }
                    int last = this.value;
                    // + binds tighter than ^: (last + previous + remaining) ^ (-1358275320 +
                    // innerValue), where innerValue comes from the previous step. With Count = 2
                    // the second value is 2 ^ (-1358275320 + 1).
                    this.value = last + this.previous + this.remaining ^ -1358275320 + this.innerValue;
                    this.previous = last;
                    break;
                default:
                    completed = true;
                    return false;
                }
                // The doubling sequence does not end, so the false branch runs only after the
                // inner enumerator was released.
                if (this.inner.AdvanceNext())
                {
                    this.innerValue = this.inner.CurrentObject();
                    this.current = this.value;
                    this.state = 1;
                    completed = true;
                    return true;
                }
                this.ReleaseInner();
                this.inner = null;
                completed = true;
                return false;
            }
            finally
            {
                if (!completed)
                {
                    ((IReleasable)this).ReleaseResources();
                }
            }
        }

        /// <summary>
        /// Marks this enumerator finished before releasing the inner one, so a later AdvanceNext
        /// returns false.
        /// </summary>
        private void ReleaseInner()
        {
            this.state = -1;
            if (this.inner != null)
            {
                this.inner.ReleaseResources();
            }
        }

        [System.Diagnostics.DebuggerHidden]
        int ITypedEnumerator<int>.CurrentObject()
        {
            return this.current;
        }

        [System.Diagnostics.DebuggerHidden]
        void IUntypedEnumerator.RestartSequence()
        {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IUntypedEnumerator.CurrentObject()
        {
            return this.current;
        }

        [System.Diagnostics.DebuggerHidden]
        ITypedEnumerator<int> ITypedEnumerable<int>.GetEnumerator()
        {
            SequenceGenerators.RunningTotalIterator iterator;
            if (this.state == -2 && 
                this.threadId == 
                System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                this.state = 0;
                iterator = this;
            }
            else
            {
                iterator = new SequenceGenerators.RunningTotalIterator(0);
            }
            iterator.remaining = this.Count;
            return iterator;
        }

        [System.Diagnostics.DebuggerHidden]
        IUntypedEnumerator IUntypedEnumerable.OpenSequence()
        {
            return ((ITypedEnumerable<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Yields 1, 2, 4, 8, 16, 32, then 5 in place of 64, then 10, 20, 40 and so on without end;
    /// once doubling overflows int the values wrap through negatives and settle at 0.
    /// </summary>
    internal sealed class DoublingIterator : ITypedEnumerable<int>, IUntypedEnumerable, ITypedEnumerator<int>, IReleasable, IUntypedEnumerator
    {
        private int state;

        private int current;

        private int threadId;

        private int value;

        [System.Diagnostics.DebuggerHidden]
        public DoublingIterator(int state)
        {
            this.state = state;
            this.threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        /// <summary>
        /// Only resets to -2; there is no inner enumerator to release.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        void IReleasable.ReleaseResources()
        {
            this.state = -2;
        }

        /// <summary>
        /// State 0 starts at 1 and state 1 doubles; any other state, including -2 after release,
        /// returns false.
        /// </summary>
        bool IUntypedEnumerator.AdvanceNext()
        {
            switch (this.state)
            {
            case 0:
                this.state = -1;
                this.value = 1;
                break;
            case 1:
                this.state = -1;
                this.value += this.value;
                // From 5 on, every doubled value is 5 times a power of two and never 64, so the
                // reset happens once.
                if (this.value == 64)
                {
                    this.value = 5;
                }
                break;
            default:
                return false;
            }
            this.current = this.value;
            this.state = 1;
            return true;
        }

        [System.Diagnostics.DebuggerHidden]
        int ITypedEnumerator<int>.CurrentObject()
        {
            return this.current;
        }

        [System.Diagnostics.DebuggerHidden]
        void IUntypedEnumerator.RestartSequence()
        {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IUntypedEnumerator.CurrentObject()
        {
            return this.current;
        }

        [System.Diagnostics.DebuggerHidden]
        ITypedEnumerator<int> ITypedEnumerable<int>.GetEnumerator()
        {
            SequenceGenerators.DoublingIterator iterator;
            if (this.state == -2 && 
                this.threadId == 
                System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                this.state = 0;
                iterator = this;
            }
            else
            {
                iterator = new SequenceGenerators.DoublingIterator(0);
            }
            return iterator;
        }

        [System.Diagnostics.DebuggerHidden]
        IUntypedEnumerator IUntypedEnumerable.OpenSequence()
        {
            return ((ITypedEnumerable<int>)this).GetEnumerator();
        }
    }

    /// <summary>
    /// Each yielded value is a RunningTotalIterator value XORed with the mask, XORed again with one
    /// fixed value when its low two bits are zero, and with another when its low four bits are then
    /// zero. The mask is also the running-total Count, so a mask from 1 to 6 yields only that many
    /// values.
    /// </summary>
    internal sealed class MaskedIterator : ITypedEnumerable<int>, IUntypedEnumerable, ITypedEnumerator<int>, IReleasable, IUntypedEnumerator
    {
        private int state;

        private int current;

        private int threadId;

        private int activeMask;

        /// <summary>
        /// Copied into activeMask by GetEnumerator, so it must be set before enumerating.
        /// </summary>
        public int Mask;

        private int remaining;

        private ITypedEnumerator<int> inner;

        [System.Diagnostics.DebuggerHidden]
        public MaskedIterator(int state)
        {
            this.state = state;
            this.threadId = System.Threading.Thread.CurrentThread.ManagedThreadId;
        }

        [System.Diagnostics.DebuggerHidden]
        void IReleasable.ReleaseResources()
        {
            int currentState = this.state;
            if (currentState == -3 || currentState == 1)
            {
                try
                {
                }
                finally
                {
                    this.ReleaseInner();
                }
            }
            this.inner = null;
            this.state = -2;
        }

        bool IUntypedEnumerator.AdvanceNext()
        {
            bool completed = false;
            try
            {
                switch (this.state)
                {
                case 0:
                    this.state = -1;
                    // Caps the sequence at seven values; for a mask of 0 or below, or above 6, the
                    // running total would go on longer and this cap ends it.
                    this.remaining = 7;
                    SequenceGenerators.RunningTotalIterator totals = new SequenceGenerators.RunningTotalIterator(-2);
                    totals.Count = this.activeMask;
                    this.inner = ((ITypedEnumerable<int>)totals).GetEnumerator();
                    this.state = -3;
                    break;
                case 1:
                    this.state = -3;
                    if (this.remaining == 0)
                    {
                        this.ReleaseInner();
                        completed = true;
                        return false;
                    }
                    break;
                default:
                    completed = true;
                    return false;
                }
                if (this.inner.AdvanceNext())
                {
                    int next = this.inner.CurrentObject() ^ this.activeMask;
                    // The low-four-bit test sees the value after this XOR, not the raw one.
                    if ((next & 3) == 0)
                    {
                        next = next ^ 2005660044;
                    }
                    this.remaining = this.remaining - 1;
                    if ((next & 15) == 0)
                    {
                        next = next ^ -1189707964;
                    }
                    this.current = next;
                    this.state = 1;
                    completed = true;
                    return true;
                }
                this.ReleaseInner();
                this.inner = null;
                completed = true;
                return false;
            }
            finally
            {
                if (!completed)
                {
                    ((IReleasable)this).ReleaseResources();
                }
            }
        }

        private void ReleaseInner()
        {
            this.state = -1;
            if (this.inner != null)
            {
                this.inner.ReleaseResources();
            }
        }

        [System.Diagnostics.DebuggerHidden]
        int ITypedEnumerator<int>.CurrentObject()
        {
            return this.current;
        }

        [System.Diagnostics.DebuggerHidden]
        void IUntypedEnumerator.RestartSequence()
        {
            throw new System.NotSupportedException();
        }

        [System.Diagnostics.DebuggerHidden]
        object IUntypedEnumerator.CurrentObject()
        {
            return this.current;
        }

        /// <summary>
        /// activeMask is read from Mask here; changing Mask later does not affect an enumerator
        /// already returned.
        /// </summary>
        [System.Diagnostics.DebuggerHidden]
        ITypedEnumerator<int> ITypedEnumerable<int>.GetEnumerator()
        {
            SequenceGenerators.MaskedIterator iterator;
            if (this.state == -2 && 
                this.threadId == 
                System.Threading.Thread.CurrentThread.ManagedThreadId)
            {
                this.state = 0;
                iterator = this;
            }
            else
            {
                iterator = new SequenceGenerators.MaskedIterator(0);
            }
            iterator.activeMask = this.Mask;
            return iterator;
        }

        [System.Diagnostics.DebuggerHidden]
        IUntypedEnumerator IUntypedEnumerable.OpenSequence()
        {
            return ((ITypedEnumerable<int>)this).GetEnumerator();
        }
    }
}
