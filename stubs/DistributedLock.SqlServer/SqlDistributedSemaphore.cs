// Stand-in for the DistributedLock.SqlServer package (not served; its neighbours DistributedLock.Core, .Postgres and
// .Redis are, and this implements Core's IDistributedSemaphore): the semaphore that VaultSemaphoreManagerSQL builds.
// Each of the MaxCount slots is a session-owned SQL Server application lock (sp_getapplock) named after the
// semaphore; a handle keeps the connection that holds its slot and frees the slot when disposed.
using System.Data;
using Microsoft.Data.SqlClient;

namespace Medallion.Threading.SqlServer;

public sealed class SqlDistributedSemaphore : IDistributedSemaphore
{
    private static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(200);
    private readonly string _connectionString;
    private readonly TimeSpan _keepaliveCadence;

    public SqlDistributedSemaphore(string name, int maxCount, string connectionString, Action<SqlConnectionOptionsBuilder> options = null)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        if (maxCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(maxCount), "MaxCount must be greater than zero.");
        }

        MaxCount = maxCount;
        _connectionString = connectionString ?? throw new ArgumentNullException(nameof(connectionString));
        var builder = new SqlConnectionOptionsBuilder();
        options?.Invoke(builder);
        _keepaliveCadence = builder.Cadence;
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
            var handle = TryTakeSlot();
            if (handle != null)
            {
                return handle;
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

    /// <summary>Tries every slot once on one connection; the connection stays open only when a slot was taken.</summary>
    private SlotHandle TryTakeSlot()
    {
        var connection = new SqlConnection(_connectionString);
        try
        {
            connection.Open();
            for (var slot = 0; slot < MaxCount; slot++)
            {
                var resource = SlotName(slot);
                using var command = connection.CreateCommand();
                command.CommandText = "sp_getapplock";
                command.CommandType = CommandType.StoredProcedure;
                command.Parameters.AddWithValue("@Resource", resource);
                command.Parameters.AddWithValue("@LockMode", "Exclusive");
                command.Parameters.AddWithValue("@LockOwner", "Session");
                command.Parameters.AddWithValue("@LockTimeout", 0);
                var result = command.Parameters.Add("@Result", SqlDbType.Int);
                result.Direction = ParameterDirection.ReturnValue;
                command.ExecuteNonQuery();
                if ((int)result.Value >= 0)
                {
                    return new SlotHandle(connection, resource, _keepaliveCadence);
                }
            }
        }
        catch
        {
            connection.Dispose();
            throw;
        }

        connection.Dispose();
        return null;
    }

    /// <summary>Application lock names are limited to 255 characters.</summary>
    private string SlotName(int slot)
    {
        var suffix = "#" + slot;
        var name = Name.Length + suffix.Length > 255 ? Name.Substring(0, 255 - suffix.Length) : Name;
        return name + suffix;
    }

    private sealed class SlotHandle : IDistributedSynchronizationHandle
    {
        private readonly object _sync = new();
        private readonly SqlConnection _connection;
        private readonly string _resource;
        private readonly Timer _keepalive;
        private bool _disposed;

        public SlotHandle(SqlConnection connection, string resource, TimeSpan keepaliveCadence)
        {
            _connection = connection;
            _resource = resource;
            if (keepaliveCadence > TimeSpan.Zero && keepaliveCadence != Timeout.InfiniteTimeSpan)
            {
                _keepalive = new Timer(_ => Ping(), null, keepaliveCadence, keepaliveCadence);
            }
        }

        /// <summary>
        /// In this stub the token never fires, whereas the library's handle can give a token that
        /// is cancelled when the connection holding the lock is lost.
        /// </summary>
        public CancellationToken HandleLostToken => CancellationToken.None;

        private void Ping()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                using var command = _connection.CreateCommand();
                command.CommandText = "SELECT 1";
                command.ExecuteScalar();
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                if (_disposed)
                {
                    return;
                }

                _disposed = true;
                _keepalive?.Dispose();
                try
                {
                    using var command = _connection.CreateCommand();
                    command.CommandText = "sp_releaseapplock";
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Resource", _resource);
                    command.Parameters.AddWithValue("@LockOwner", "Session");
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // Closing the session frees its application locks in any case.
                    _connection.Dispose();
                }
            }
        }

        public ValueTask DisposeAsync()
        {
            Dispose();
            return ValueTask.CompletedTask;
        }
    }
}

/// <summary>The connection options that VaultSemaphoreManagerSQL sets.</summary>
public sealed class SqlConnectionOptionsBuilder
{
    /// <summary>
    /// Keepalive is off unless KeepaliveCadence is called in this stub, whereas the library's
    /// builder pings held connections by default.
    /// </summary>
    internal TimeSpan Cadence { get; private set; } = Timeout.InfiniteTimeSpan;

    /// <summary>How often a held connection is pinged; InfiniteTimeSpan turns the ping off.</summary>
    public SqlConnectionOptionsBuilder KeepaliveCadence(TimeSpan keepaliveCadence)
    {
        Cadence = keepaliveCadence;
        return this;
    }
}
