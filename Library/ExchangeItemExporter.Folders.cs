using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;
using Independentsoft.Exchange;
using Restriction = Independentsoft.Exchange.Restriction;

internal abstract partial class ExchangeItemExporter
{
    /// <summary>
    /// Page size of a folder's item listing when no batch size is set.
    /// </summary>
    private const int DefaultPageSize = 1000;

    /// <summary>
    /// Lists the items of each folder page by page and hands each one to the callback. Calendar
    /// folders use the appointment restriction when one is given. A query string (deprovisioning's
    /// mail query) lists by that query instead of the restrictions. A folder whose listing fails is
    /// logged and left; what its callback throws goes on to the caller.
    /// </summary>
    protected void ProcessFolderItems(IUserStatistics stats, List<ExchangeFolder> folderList, List<PropertyPath> itemPaths,
        Restriction restriction, Restriction appointmentRestriction, FolderItemCallback action, string queryString)
    {
        foreach (var folder in folderList ?? new List<ExchangeFolder>())
        {
            var folderRestriction = appointmentRestriction != null && folder.FolderType == BasicFolderType.Calendar
                ? appointmentRestriction
                : restriction;
            var view = new IndexedPageView { MaxEntriesReturned = BatchSize > 0 ? BatchSize : DefaultPageSize };
            while (true)
            {
                FindItemResponse page;
                try
                {
                    if (!string.IsNullOrWhiteSpace(queryString))
                    {
                        var shape = new ItemShape(ShapeType.IdOnly);
                        foreach (var path in itemPaths ?? new List<PropertyPath>())
                            shape.PropertyPaths.Add(path);
                        page = exchangeService.Service.FindItem(new List<FolderId> { folder.FolderId }, shape, view, ItemQueryTraversal.Shallow, new QueryString(queryString))[0];
                    }
                    else
                    {
                        page = exchangeService.FindItem(folder.FolderId, itemPaths, folderRestriction, view);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "Listing the items of folder '{0}' failed", folder.Name);
                    break;
                }

                foreach (var item in page.Items)
                {
                    action(item, stats, folder);
                }

                if (page.IncludesLastItemInRange || page.Items.Count == 0)
                    break;
                view.Offset = page.IndexedPagingOffset;
            }
        }
    }
}
