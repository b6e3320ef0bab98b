using MelveVia.Grpc.Common.Models;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    /// <summary>
    /// Carries a list of scan items (Users) for FetchService to Scan in progress (FetchStatistics).
    /// </summary>
    public class OnFetchScanItemsCompletedEventArgs : EventArgs
    {
        /// <summary>
        /// Items starts empty, not null, so callers can add to it at once.
        /// </summary>
        public OnFetchScanItemsCompletedEventArgs()
        {
            Items = new List<ItemToScan>();
        }

        public IList<ItemToScan> Items { get; set; }
        /// <summary>
        /// Set separately from Items; the code does not link it to Items.Count.
        /// </summary>
        public int ImportedItemsCount { get; set; }
    }
}
