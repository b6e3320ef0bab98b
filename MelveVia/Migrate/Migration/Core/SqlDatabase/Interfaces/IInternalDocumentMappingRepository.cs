using Dapper;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Entries;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;
using System.Collections.Generic;
using System.Data.SqlClient;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces
{
    /// <summary>
    /// Reads document mapping and inventory records.
    /// </summary>
    public interface IInternalDocumentMappingRepository
    {
        /// <summary>
        /// Finds previously migrated documents that match the given conditions.
        /// </summary>
        IList<InternalDocumentRecord> TryFindExistingMigratedDocument(string[] conditions);
        /// <summary>
        /// Loads all records into memory; the streamed methods below avoid this.
        /// </summary>
        IList<InternalDocumentRecord> GetAllInternalDocumentRecords();
        IList<DocumentMappingEntry> GetDocumentMappings();

        /// <summary>Streams document mappings without loading all rows into memory. Caller must dispose the enumerator.</summary>
        IEnumerable<DocumentMappingEntry> GetDocumentMappingsStreamed();

        /// <summary>Streams Office365 document mapping rows grouped / ordered by destination location then id.</summary>
        IEnumerable<Office365MappingRow> GetOffice365MappingRowsStreamed();

        /// <summary>
        /// Streams inventory records for a single user, deduplicated by path using the mapping table.
        /// This is an ordered stream that yields the oldest document first for each unique path.
        /// </summary>
        IEnumerable<InternalDocumentRecord> GetDeduplicatedRecordsForUserStreamed(string userId);

        /// <summary>
        /// Counts the mappings for the given import name.
        /// </summary>
        long CountDocumentMappingsForUser(string importName);

        /// <summary>
        /// Deletes every mapping of the domain.
        /// </summary>
        void DeleteDocumentMappings();
    }
}
