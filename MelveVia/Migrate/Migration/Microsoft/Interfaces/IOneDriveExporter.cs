/*
 * Declares an exporter that processes all items, or only failed ones when failedItemsOnly is set,
 * or a given list of failed items.
 */
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;

public interface IOneDriveExporter
{
    void Process(Dictionary<string, object> keyValues = null, bool failedItemsOnly = false);
    void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems, Dictionary<string, object> keyValues = null);
}
