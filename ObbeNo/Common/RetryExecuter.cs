using MelveVia.Migrate.Common;
using ObbeNo.Common.Utils;

namespace ObbeNo.Common;

/// <summary>
/// The retry executer the programs register: RetryExecuterBase with the services' retry settings.
/// </summary>
public class RetryExecuter : RetryExecuterBase
{
    public RetryExecuter()
        : base(new RetryExecuterConfiguration())
    {
    }
}
