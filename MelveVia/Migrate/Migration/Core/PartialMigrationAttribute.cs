using System;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// an attribute used to separate fields that are not persisted by the Export process.  We use this attribute to know
    /// which fields (i.e. properties) to update in the Import process.
    /// 
    /// this is used in some Migration classes (e.g. Documents.cs) because those export fields need to be written to disk in
    /// a specific order, but that makes it more efficient to read into memory as a batch.  So we read
    /// the desired fields into memory and then reorder them appropriately (if necessary).
    /// </summary>
    public class PartialMigrationAttribute : Attribute
    {
        /// <summary>
        /// Marker only; it carries no data.
        /// </summary>
        public PartialMigrationAttribute()
        {

        }
    }
}
