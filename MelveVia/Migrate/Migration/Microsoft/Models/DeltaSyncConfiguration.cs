/*
 * Holds tunable limits for delta synchronisation, each with a default value, and exposes the two
 * millisecond settings as TimeSpan values. The setters accept any value, so ranges are enforced
 * only when a caller runs Validate.
 */
using System;
using MelveVia.Migrate.Migration.Microsoft.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Models;

public class DeltaSyncConfiguration
{
    private int _memoryCleanupThreshold = 200; // Cleanup when cache exceeds this size
    private int _timeoutMilliseconds = 30 * 60 * 1000; // 30 minutes
    private int _maxRetryAttempts = 2;
    private int _retryDelayMilliseconds = 1500;
    private int _baseRetryDelaySeconds = 2;
    private int _maxRetryDelaySeconds = 30;
    private int _deltaTokenRetryAttempts = 1;

    public DeltaSyncConfiguration()
    {
    }

    public int MemoryCleanupThreshold { get => _memoryCleanupThreshold; set => _memoryCleanupThreshold = value; }
    public int TimeoutMilliseconds { get => _timeoutMilliseconds; set => _timeoutMilliseconds = value; }
    public int MaxRetryAttempts { get => _maxRetryAttempts; set => _maxRetryAttempts = value; }
    public int RetryDelayMilliseconds { get => _retryDelayMilliseconds; set => _retryDelayMilliseconds = value; }
    public int BaseRetryDelaySeconds { get => _baseRetryDelaySeconds; set => _baseRetryDelaySeconds = value; }
    public int MaxRetryDelaySeconds { get => _maxRetryDelaySeconds; set => _maxRetryDelaySeconds = value; }
    public int DeltaTokenRetryAttempts { get => _deltaTokenRetryAttempts; set => _deltaTokenRetryAttempts = value; }

    /// <summary>
    /// Both TimeSpan properties are computed on each read, so they reflect later changes to the
    /// millisecond settings; the default 1500 ms gives a RetryDelay of 1.5 seconds.
    /// </summary>
    public TimeSpan Timeout => TimeSpan.FromMilliseconds(TimeoutMilliseconds);
    public TimeSpan RetryDelay => TimeSpan.FromMilliseconds(RetryDelayMilliseconds);

    /// <summary>
    /// Checks only three settings and throws on the first one out of range. MemoryCleanupThreshold
    /// must be at least 1, TimeoutMilliseconds at least 1000, and MaxRetryAttempts at least 0, so
    /// zero retries is allowed. The delay and delta-token retry settings are not checked.
    /// </summary>
    public void Validate()
    {
        if (MemoryCleanupThreshold < 1)
            throw new ArgumentOutOfRangeException(nameof(MemoryCleanupThreshold));
        
        // For example, 999 throws, while 1000 passes as a one-second timeout.
        if (TimeoutMilliseconds < 1000)
            throw new ArgumentOutOfRangeException(nameof(TimeoutMilliseconds));
            
        if (MaxRetryAttempts < 0)
            throw new ArgumentOutOfRangeException(nameof(MaxRetryAttempts));
    }
}
