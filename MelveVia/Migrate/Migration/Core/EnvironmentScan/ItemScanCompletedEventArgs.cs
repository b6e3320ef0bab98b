/*
 * Event data naming one scanned item by its Guid key and its name.
 */
using System;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class ItemScanCompletedEventArgs : EventArgs
    {
        public ItemScanCompletedEventArgs()
        {
        }
        public Guid ItemKey { get; set; }
        public string Name { get; set; }
    }
}
