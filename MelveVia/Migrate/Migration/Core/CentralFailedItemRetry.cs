using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Object to capture failures across mutliple servers
    /// </summary>
    public class CentralFailedItemRetry : FailedItemRetry
    {
        /// <summary>
        /// The base class sets up the identifier; this subclass only marks the record for central
        /// storage.
        /// </summary>
        public CentralFailedItemRetry(Configuration configuration, string userId) : base(configuration, userId)
        {
            // Should not have to do anything, the base should handle the class identifier instance
            
        }

        /// <summary>
        /// Required by the framework
        /// </summary>
        public CentralFailedItemRetry() { }
    }
}
