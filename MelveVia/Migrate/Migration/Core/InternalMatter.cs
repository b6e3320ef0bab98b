/*
 * Holds one matter as a persistable record built on InternalBase: an id, a name, a description, a
 * creation time, a hold id and the export queries tied to the matter. GetExportId looks only at
 * the first export query, so the order in which exports are added decides which id callers get
 * back.
 */
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalMatter : InternalBase
    {
        private string matterId = string.Empty;
        private string name = string.Empty;
        private string description = string.Empty;
        /// <summary>
        /// A matter whose creation time is never assigned keeps DateTimeUtility.EpochTime rather
        /// than DateTime.MinValue.
        /// </summary>
        private DateTime dateCreated = DateTimeUtility.EpochTime;
        private string holdId = string.Empty;
        /// <summary>
        /// Starts as an empty list, so on a fresh matter GetExportId returns null instead of
        /// throwing.
        /// </summary>
        private List<VaultExportSearchQuery> exports = new List<VaultExportSearchQuery>();

        public InternalMatter() : base()
        {
        }

        public InternalMatter(Configuration configuration, string userId) : base(configuration, userId, null)
        {
        }

        public string MatterId
        {
            get
            {
                return matterId;
            }
            set
            {
                matterId = value;
            }
        }

        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }

        [LongText(true)]
        public string Description
        {
            get
            {
                return description;
            }
            set
            {
                description = value;
            }
        }

        public DateTime DateCreated
        {
            get
            {
                return dateCreated;
            }
            set
            {
                dateCreated = value;
            }
        }

        public string HoldId
        {
            get
            {
                return holdId;
            }
            set
            {
                holdId = value;
            }
        }

        public List<VaultExportSearchQuery> Exports
        {
            get { return exports; }
            set { exports = value; }
        }

        public string GetExportId()
        {
            // Returns the Id of the first export, or null when the list is empty or that first
            // entry is null. For example, exports [q1, q2] give q1.Id, and q2 is never read. A
            // null list, which the setter allows, makes FirstOrDefault throw
            // ArgumentNullException.
            return Exports.FirstOrDefault()?.Id;
        }
    }
}
