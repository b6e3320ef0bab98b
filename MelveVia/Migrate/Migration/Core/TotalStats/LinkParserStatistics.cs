/*
 * Carries link-parser totals as settable counters, plus counts of replaced links keyed by type;
 * LinkParserTotalsAggregator fills one from per-user figures. The dictionary starts empty here, so
 * reading a key that was never added throws. The aggregator replaces it with a dictionary seeded
 * with its five keys.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.TotalStats
{
    public sealed class LinkParserStatistics
    {
        private int _scanned;
        private int _mapped;
        private int _replaced;
        private int _alreadyReplaced;
        private int _noLinksUsers;
        private Dictionary<string, int> _replacedByMimeType = new Dictionary<string, int>();

        public int Scanned
        {
            get => _scanned;
            set => _scanned = value;
        }

        public int Mapped
        {
            get => _mapped;
            set => _mapped = value;
        }

        public int Replaced
        {
            get => _replaced;
            set => _replaced = value;
        }

        public int AlreadyReplaced
        {
            get => _alreadyReplaced;
            set => _alreadyReplaced = value;
        }

        public int NoLinksUsers
        {
            get => _noLinksUsers;
            set => _noLinksUsers = value;
        }

        public Dictionary<string, int> ReplacedByMimeType
        {
            get => _replacedByMimeType;
            set => _replacedByMimeType = value;
        }
    }
}
