using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Calendar;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Contacts;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Tasks;
using MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Folders;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan
{
    /// <summary>
    /// Finds the calendar items of a scanned mailbox.
    /// </summary>
    public interface IExchangeCalendarDiscoveryService : IMailItemDiscoveryService<CalendarScanItem>
    {
    }

    /// <summary>
    /// Finds the contacts of a scanned mailbox.
    /// </summary>
    public interface IExchangeContactDiscoveryService : IMailItemDiscoveryService<ContactScanItem>
    {
    }

    /// <summary>
    /// Finds the tasks of a scanned mailbox.
    /// </summary>
    public interface ITaskDiscoveryService : IMailItemDiscoveryService<TaskScanItem>
    {
    }

    /// <summary>
    /// Finds the folders of a scanned mailbox or of the public folders.
    /// </summary>
    public interface IExchangeFolderDiscoveryService : IMailItemDiscoveryService<ExchangeScanFolder>
    {
    }

    /// <summary>
    /// Common base of the item discovery services of a scan.
    /// </summary>
    public abstract class MailItemDiscoveryBase
    {
    }
}
