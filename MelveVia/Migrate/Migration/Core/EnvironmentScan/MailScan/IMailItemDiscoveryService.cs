/*
 * Finds mail items of type T, which needs a parameterless constructor, into an
 * IGenericSqliteBackedDictionary; a cancellation token can be passed.
 */
using System.Threading;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan
{
    public interface IMailItemDiscoveryService<T>
        where T : new()
    {
        IGenericSqliteBackedDictionary<T> Find();
        IGenericSqliteBackedDictionary<T> Find(CancellationToken cancellationToken);
    }
}
