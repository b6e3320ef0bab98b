using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;

namespace MelveVia.Migrate.Migration.Core
{
    public partial class InternalDocumentRecord
    {
        /// <summary>
        /// Finds the latest record of a document migrated for the user under the given name whose
        /// original location is one of the given forms (a link can be stored raw or encoded);
        /// null when none is recorded.
        /// </summary>
        public static InternalDocumentRecord TryFindExistingMigratedDocumentByNameAndBaseOriginalLocation(Configuration configuration,
            string userId, string name, List<string> originalLocations)
        {
            if (string.IsNullOrEmpty(name) || originalLocations == null || originalLocations.Count == 0)
            {
                return null;
            }

            var conditions = new List<DbConstraint>
            {
                new DbConstraint { Name = nameof(Name), Value = name },
                new DbConstraint { Name = nameof(UserId), Value = userId }
            };
            var type = configuration.MultiServerMigration ? typeof(InternalDocumentRecord) : typeof(InternalDocumentRecordPersistent);
            var db = DbAccessFactory.Create(configuration, type, userId, true, configuration.MultiServerMigration, false);
            IEnumerable<InternalDocumentRecord> records = configuration.MultiServerMigration
                ? db.GetObjects<InternalDocumentRecord>(conditions, null, false)
                : db.GetObjects<InternalDocumentRecordPersistent>(conditions, null, false);

            return records?
                .Where(r => originalLocations.Any(l => !string.IsNullOrEmpty(r.OriginalLocation) && r.OriginalLocation.StartsWith(l, System.StringComparison.OrdinalIgnoreCase)))
                .OrderBy(r => r.Timestamp)
                .LastOrDefault();
        }
    }
}
