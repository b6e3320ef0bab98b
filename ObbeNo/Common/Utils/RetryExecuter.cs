using MelveVia.Migrate.Common;

namespace ObbeNo.Common.Utils;

/// <summary>
/// The retry executer that the programs register for <see cref="IRetryExecuter"/>:
/// <see cref="RetryExecuterBase"/> with the services' retry settings.
/// </summary>
public class RetryExecuter : RetryExecuterBase
{
    public RetryExecuter()
        : base(new RetryExecuterConfiguration())
    {
    }
}
