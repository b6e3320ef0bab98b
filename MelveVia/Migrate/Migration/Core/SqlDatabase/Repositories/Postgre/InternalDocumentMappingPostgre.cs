/*
 * Reads and clears internal document mapping records in PostgreSQL through named database
 * functions and the base repository helpers. Four of the read methods call the same
 * GetInternalDocumentMappings function. They differ only in the row type requested and in whether
 * results come back as an IList or through the streamed helper with a timeout of 600.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using Dapper;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

public class InternalDocumentMappingPostgre : BaseRepositoryPostgre<InternalDocumentRecord>, IInternalDocumentMappingRepository
{
    public InternalDocumentMappingPostgre(string connectionString, IRetryExecuter retryExecuter) 
        : base(connectionString, retryExecuter) { }

    /// <summary>
    /// All condition strings are sent as one array parameter in a single function call.
    /// </summary>
    public IList<InternalDocumentRecord> TryFindExistingMigratedDocument(string[] conditions)
    {
        ThrowIf.Argument.IsEmpty(conditions, nameof(conditions));

        return GetListFunction<InternalDocumentRecord>(nameof(CustomPostgreDatabaseFunctions.GetByConditionInternalDocumentRecord),
            new { conditions = conditions });
    }

    public IList<InternalDocumentRecord> GetAllInternalDocumentRecords()
    {
        // Uses the same function as GetDocumentMappings; the rows are requested as
        // InternalDocumentRecord instead.
        return GetListFunction<InternalDocumentRecord>(nameof(CustomPostgreDatabaseFunctions.GetInternalDocumentMappings),
            null);
    }

    public IList<DocumentMappingEntry> GetDocumentMappings()
    {
        return GetListFunction<DocumentMappingEntry>(nameof(CustomPostgreDatabaseFunctions.GetInternalDocumentMappings),
            null);
    }

    /// <summary>
    /// Uses the same function and row type as GetDocumentMappings, but reads through the streamed
    /// helper with a longer timeout and returns IEnumerable instead of IList.
    /// </summary>
    public IEnumerable<DocumentMappingEntry> GetDocumentMappingsStreamed()
    {
        return GetListFunctionStreamed<DocumentMappingEntry>(nameof(CustomPostgreDatabaseFunctions.GetInternalDocumentMappings),
            null, timeout: 600);
    }

    public IEnumerable<Office365MappingRow> GetOffice365MappingRowsStreamed()
    {
        return GetListFunctionStreamed<Office365MappingRow>(
            nameof(CustomPostgreDatabaseFunctions.GetInternalDocumentMappings),
            null,
            timeout: 600);
    }

    public IEnumerable<InternalDocumentRecord> GetDeduplicatedRecordsForUserStreamed(string userId)
    {
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        return GetListFunctionStreamed<InternalDocumentRecord>(
            nameof(CustomPostgreDatabaseFunctions.GetDeduplicatedInternalDocumentRecordsForUser),
            new { userId = userId },
            timeout: 600);
    }

    /// <summary>
    /// Passes importName as the only argument to CountInternalDocumentMappingsForUser and reads
    /// back a single long.
    /// </summary>
    public long CountDocumentMappingsForUser(string importName)
    {
        ThrowIf.Argument.IsEmpty(importName, nameof(importName));

        return ExecuteFunctionScalar<long>(
            nameof(CustomPostgreDatabaseFunctions.CountInternalDocumentMappingsForUser),
            new { importName = importName });
    }

    /// <summary>
    /// Passes no arguments, so nothing on this side narrows the deletion to any id.
    /// </summary>
    public void DeleteDocumentMappings()
    {
        ExecuteFunction(nameof(CustomPostgreDatabaseFunctions.DeleteInternalDocumentMappings), null);
    }
}
