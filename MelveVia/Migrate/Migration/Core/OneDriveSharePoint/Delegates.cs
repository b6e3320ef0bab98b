/*
 * Callback signatures used when processing SharePoint items and report items, plus one hook that
 * receives a whole batch of items at once.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class Delegates
    {
        public delegate bool ProcessOneDriveItemDelegate(InternalSharePointItem item);
        public delegate bool ProcessReportItemDelegate(
            InternalSharePointList library,
            InternalSharePointItem reportItem,
            SharePointScanProcessUserContext context);
        /// <summary>
        /// Takes the full list rather than a single item and returns nothing.
        /// </summary>
        public delegate void PreProcessDelegate(List<InternalSharePointItem> item);
    }
}
