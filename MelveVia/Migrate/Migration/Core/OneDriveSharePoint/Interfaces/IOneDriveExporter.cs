/*
 * Declares an exporter with a full run and a retry run over earlier failures, both taking the same
 * optional key/value dictionary, which defaults to null.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

public interface IOneDriveExporter
{
    void Process(Dictionary<string, object> keyValues = null);
    /// <summary>
    /// Receives the failed items as an IEnumerable, so a lazily built sequence can be passed.
    /// </summary>
    void ProcessFailedItems(IEnumerable<FailedItemRetry> failedItems, Dictionary<string, object> keyValues = null);
}
