/*
 * Adds no members to InternalDocumentRecord; the separate type gives DbAccessFactory a distinct
 * table that TryFindExistingMigratedDocument searches when MultiServerMigration is off.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class InternalDocumentRecordPersistent : InternalDocumentRecord
    {
        #region Constructors
        public InternalDocumentRecordPersistent()
            : base()
        {
        }

        public InternalDocumentRecordPersistent( Configuration config, string userId )
            : base( config, userId )
        {
        }
        #endregion
    }
}
