// Stand-in for the DistributedLock.WaitHandles package (not served; its neighbour DistributedLock.Core is, and this
// implements Core's IDistributedSemaphore): the machine-wide semaphore that VaultSemaphoreManagerWaitHandle builds.
// Each of the MaxCount slots is an exclusively opened file in the temporary folder, named after the semaphore, so
// slots are shared by every process on the machine; a handle frees its slot when disposed, from any thread.
namespace Medallion.Threading.WaitHandles;

public sealed class WaitHandleDistributedSemaphore : IDistributedSemaphore
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);
    private readonly string _slotPrefix;

    public WaitHandleDistributedSemaphore(string name, int maxCount)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        if (maxCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxCount), "MaxCount must be greater than zero.");
        }

        MaxCount = maxCount;
        var fileName = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) || c == '\\' ? '_' : c));
        _slotPrefix = Path.Combine(Path.GetTempPath(), "semaphore-" + fileName);
    }

    public string Name { get; }

    public int MaxCount { get; }

    public IDistributedSynchronizationHandle TryAcquire(TimeSpan timeout = default, CancellationToken cancellationToken = default)
    {
        var waitForever = timeout == Timeout.InfiniteTimeSpan;
        if (timeout < TimeSpan.Zero && !waitForever)
        {
            throw new ArgumentOutOfRangeException(nameof(timeout));
        }

        var deadline = DateTime.UtcNow + (waitForever ? TimeSpan.Zero : timeout);
        while (true)
        {
            cancellationToken.ThrowIfCancellationRequested();
            for (var slot = 0; slot < MaxCount; slot++)
            {
                try
                {
                    // Each slot here is an exclusively opened file in the temporary folder, polled
                    // every 100 ms, where the library waits on a named Windows semaphore. The
                    // slot's file stays on disk after its handle is disposed.
                    var file = new FileStream($"{_slotPrefix}.{slot}", FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    return new SlotHandle(file);
                }
                catch (IOException)
                {
                    // The slot is held by another handle.
                }
            }

            if (!waitForever && DateTime.UtcNow >= deadline)
            {
                return null;
            }

            cancellationToken.WaitHandle.WaitOne(PollInterval);
        }
    }

    public IDistributedSynchronizationHandle Acquire(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        return TryAcquire(timeout ?? Timeout.InfiniteTimeSpan, cancellationToken)
               ?? throw new TimeoutException($"Timed out waiting for a slot of semaphore {Name}.");
    }

    public ValueTask<IDistributedSynchronizationHandle> TryAcquireAsync(TimeSpan timeout = default, CancellationToken cancellationToken = default)
    {
        return new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => TryAcquire(timeout, cancellationToken), cancellationToken));
    }

    public ValueTask<IDistributedSynchronizationHandle> AcquireAsync(TimeSpan? timeout = null, CancellationToken cancellationToken = default)
    {
        return new ValueTask<IDistributedSynchronizationHandle>(Task.Run(() => Acquire(timeout, cancellationToken), cancellationToken));
    }

    private sealed class SlotHandle : IDistributedSynchronizationHandle
    {
        private FileStream _file;

        public SlotHandle(FileStream file)
        {
            _file = file;
        }

        public CancellationToken HandleLostToken => CancellationToken.None;

        public void Dispose()
        {
            Interlocked.Exchange(ref _file, null)?.Dispose();
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}
