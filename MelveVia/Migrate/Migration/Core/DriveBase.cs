using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Base for per-user drive workers. Configuration and user are required and checked in the
/// constructor.
/// </summary>
public abstract class DriveBase : IDisposable
{
    // If we have an anonymous function that captures,
    // then we need these fields to be accessible by the closure.
    protected Configuration _configuration;
    protected string _userId; 
    protected UserConfiguration _user;

    protected DriveBase(Configuration configuration, UserConfiguration user)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsNull(user, nameof(user));

        _configuration = configuration;
        _user = user;
    }
    private bool _disposed;

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only records that disposal happened. Derived classes override this to release their own
    /// resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!_disposed)
        {
            _disposed = true;
        }
    }
}
