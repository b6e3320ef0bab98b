using System.Collections.Concurrent;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Collects the limitations raised for one scanned item; a concurrent bag lets validators add
    /// from several threads.
    /// </summary>
    public class ScanItemValidationResult {
		public ScanItemValidationResult() {
			Limitations = new ConcurrentBag<LimitationData>();
		}

		public bool IsValid
		{
			get
			{
				// An item is valid only when no limitation has been added.
				return !Limitations.Any();
			}
		}

		public ConcurrentBag<LimitationData> Limitations
		{
			get; set;
		}

        /// <summary>
        /// Performs the logic to build the unique list of Limitations.Message into a single string formatted value.
        /// </summary>
        public string BuildLimitationsReason()
        {
            // Messages keep every entry, duplicates included, and a bag gives no fixed order.
            return string.Join(" ___ ", Limitations.Select(c=> c.Message));
        }

        /// <summary>
        /// Performs the logic to build the unique list of Limitation enums into a single string formatted value.
        /// </summary>
        public string BuildLimitations() {
            // States are deduplicated and listed from the highest enum value down, so the output
            // order is stable; an empty bag reports None.
            return Limitations.Count > 0
                ? string.Join(" ___ ", Limitations.Select(c=>(int)c.State).Distinct().OrderByDescending(c=>c).Select(c=> ((LimitationState)c).ToString()))
                : LimitationState.None.ToString();
        }
    }
}
