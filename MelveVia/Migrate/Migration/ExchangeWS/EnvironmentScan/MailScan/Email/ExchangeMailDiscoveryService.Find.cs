using Independentsoft.Exchange;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;

namespace MelveVia.Migrate.Migration.ExchangeWS.EnvironmentScan.MailScan.Email;

public partial class ExchangeMailDiscoveryService
{
    /// <summary>
    /// Page size of the item listing of a folder.
    /// </summary>
    private const int PageSize = 200;

    /// <summary>
    /// Lists the messages of every scanned folder page by page (within the configured date range)
    /// and keeps those CreateEmailScanItem accepts, keyed by a running number. A folder whose
    /// listing fails is tracked as an error for the user and skipped.
    /// </summary>
    public IGenericSqliteBackedDictionary<EmailScanItem> Find(CancellationToken cancellationToken)
    {
        var result = EnvironmentScanUtils.BuildBackedDictionary<EmailScanItem>(_configuration, _user.ItemKey.ToString(), null, 1000);
        var restriction = _configuration.ToEmailRestriction();
        var counter = 0;

        foreach (var folder in _folders.Values)
        {
            var view = new IndexedPageView { MaxEntriesReturned = PageSize };
            while (true)
            {
                cancellationToken.ThrowIfCancellationRequested();
                FindItemResponse page;
                try
                {
                    page = _service.FindItem(new FolderId(folder.Id), ItemPropertyPathCatalog.GetSentTimePaths(), restriction, view);
                }
                catch (Exception e)
                {
                    var message = $"Error getting items for folder {folder.Name}, offset {view.Offset}. Skipping this folder...";
                    Logger.Error(e, message);
                    _errorTracker.TrackError(_user, message, true);
                    break;
                }

                foreach (var item in page.Items)
                {
                    var scanItem = CreateEmailScanItem(item, folder);
                    if (scanItem != null)
                    {
                        result.Add(counter.ToString(), scanItem);
                        counter++;
                    }
                }

                if (page.IncludesLastItemInRange || page.Items.Count == 0)
                    break;
                view.Offset = page.IndexedPagingOffset;
            }
        }

        return result;
    }
}
