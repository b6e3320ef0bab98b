using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Records items that failed so that a later run can retry them, and lists them again.
/// </summary>
public interface IFailedItemManager
{
    FailedItemRetry CreateFailedItemRetry(Configuration configuration, string userId, string itemId,
        MessageType messageType, Dictionary<string, string> sourceIds, string userExportName);

    IEnumerable<FailedItemRetry> GetFailedItems(Configuration configuration, string userId, MessageType messageType,
        string userExportName);
}
