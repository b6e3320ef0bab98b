/*
 * Holds two mutable counters, one for import throttling and one for export throttling, with plain
 * get and set properties and no checks or locking.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ThrottledUserCounts
    {
        private int _importThrottledCount;
        private int _exportThrottledCount;

        public int ImportThrottledCount
        {
            get => _importThrottledCount;
            set => _importThrottledCount = value;
        }

        public int ExportThrottledCount
        {
            get => _exportThrottledCount;
            set => _exportThrottledCount = value;
        }
    }
}
