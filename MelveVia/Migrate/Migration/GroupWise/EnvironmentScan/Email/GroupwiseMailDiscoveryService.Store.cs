using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.GroupWise.EnvironmentScan.Email
{
    /// <summary>
    /// The scan's results as the discovery interface hands them on: the items the mailbox walk
    /// yields, stored under a running index from "0".
    /// </summary>
    public partial class GroupwiseMailDiscoveryService
    {
        IGenericSqliteBackedDictionary<EmailScanItem> IMailItemDiscoveryService<EmailScanItem>.Find()
        {
            return ((IMailItemDiscoveryService<EmailScanItem>)this).Find(CancellationToken.None);
        }

        IGenericSqliteBackedDictionary<EmailScanItem> IMailItemDiscoveryService<EmailScanItem>.Find(CancellationToken cancellationToken)
        {
            var items = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString());
            var index = 0;
            foreach (var item in Find(cancellationToken))
            {
                items.Add(index.ToString(), item);
                index++;
            }

            return items;
        }
    }
}
