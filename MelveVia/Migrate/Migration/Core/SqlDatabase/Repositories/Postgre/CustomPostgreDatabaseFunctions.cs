/*
 * Supplies SQL text for the Postgre repositories: one statement recomputes the total statistics
 * row, and each of the others defines a function over the DomainFailedItemRetry or
 * InternalDocumentRecord tables. The definitions use CREATE OR REPLACE, so running them again on
 * an existing database replaces the bodies instead of failing, as long as the argument and return
 * types stay the same. Table and column names are double-quoted to keep their mixed case.
 * Parameters carry a p_ prefix, so inside a body they cannot be mistaken for a column.
 */
using MelveVia.Migrate.Migration.Core.Attributes;
using System.Linq;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Core.SqlDatabase.Repositories.Postgre;

/// <summary>
/// The database functions the Postgre repositories call by name: each member returns the SQL that
/// creates the function of its own name (PostgreSQL folds the unquoted name to lower case), and
/// GlobalMigrationPostgreDatabaseCreator runs them on the global migration database.
/// RecalculateTotalStats returns the statistics query itself.
/// </summary>
public static class CustomPostgreDatabaseFunctions
{
    /// <summary>
    /// Sums every StatisticsCounter column of the UserStatistics rows into the TotalStatistics row
    /// whose Id is the text of @Param, adding the row when it is missing.
    /// </summary>
    public static string RecalculateTotalStats()
    {
        // The column list comes from reflection, so a new TotalStatistics property marked
        // StatisticsCounter joins the query with no SQL change. The same name must also exist as a
        // UserStatistics column. Each name is quoted, so a property named Size becomes "Size".
        var columns = typeof(TotalStats.TotalStatistics).GetProperties(BindingFlags.Instance | BindingFlags.Public)
            .Where(c => c.GetCustomAttribute<StatisticsCounterAttribute>() != null)
            .Select(c => $"\"{c.Name}\"")
            .ToList();

        // An upsert in one statement. The totals CTE sums all UserStatistics rows, and COALESCE
        // turns the NULL sum of an empty table into 0. The updated CTE overwrites the matching
        // row, and the INSERT runs only when updated returned nothing. The sums replace the stored
        // values instead of adding to them, so running it twice gives the same totals.
        return $@"WITH totals AS (
    SELECT CAST(@Param AS text) AS ""Id"", {string.Join(", ", columns.Select(c => $"COALESCE(SUM({c}), 0) AS {c}"))}
    FROM ""UserStatistics""),
updated AS (
    UPDATE ""TotalStatistics"" t SET {string.Join(", ", columns.Select(c => $"{c} = totals.{c}"))}
    FROM totals WHERE t.""Id"" = totals.""Id"" RETURNING 1)
INSERT INTO ""TotalStatistics"" (""Id"", {string.Join(", ", columns)})
SELECT ""Id"", {string.Join(", ", columns)} FROM totals WHERE NOT EXISTS (SELECT 1 FROM updated);";
    }

    /// <summary>
    /// First updates the rows that match on configuration, Id and UserId, then inserts the rest in
    /// array order through WITH ORDINALITY. IS NOT DISTINCT FROM lets a NULL UserId match a NULL
    /// UserId. NOT EXISTS sees only the rows stored before this statement, so two equal items in
    /// one array are not matched against each other.
    /// </summary>
    public static string AddOrUpdateItemsDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION AddOrUpdateItemsDomainFailedItemRetry(p_configuration_id uuid, p_items failed_item_retry_postge[])
RETURNS void LANGUAGE plpgsql AS $$
BEGIN
    UPDATE ""DomainFailedItemRetry"" f
    SET ""UserExportName"" = i.""UserExportName"", ""SourceIds"" = i.""SourceIds"",
        ""MigrationItemType"" = i.""MigrationItemType"", ""MigrationPlatformExport"" = i.""MigrationPlatformExport""
    FROM unnest(p_items) i
    WHERE f.""ConfigurationId"" = p_configuration_id AND f.""Id"" = i.""Id"" AND f.""UserId"" IS NOT DISTINCT FROM i.""UserId"";

    INSERT INTO ""DomainFailedItemRetry"" (""Id"", ""ConfigurationId"", ""UserId"", ""UserExportName"", ""SourceIds"", ""MigrationItemType"", ""MigrationPlatformExport"")
    SELECT i.""Id"", p_configuration_id, i.""UserId"", i.""UserExportName"", i.""SourceIds"", i.""MigrationItemType"", i.""MigrationPlatformExport""
    FROM unnest(p_items) WITH ORDINALITY i
    WHERE NOT EXISTS (SELECT 1 FROM ""DomainFailedItemRetry"" f
        WHERE f.""ConfigurationId"" = p_configuration_id AND f.""Id"" = i.""Id"" AND f.""UserId"" IS NOT DISTINCT FROM i.""UserId"")
    ORDER BY i.ordinality;
END $$;";

    /// <summary>
    /// Pages are numbered from zero, in the order the items were stored.
    /// </summary>
    public static string GetItemsDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION GetItemsDomainFailedItemRetry(p_configuration_id uuid, p_user_id text, p_page_number int, p_page_size int)
RETURNS SETOF ""DomainFailedItemRetry"" LANGUAGE sql STABLE AS $$
    SELECT * FROM ""DomainFailedItemRetry""
    WHERE ""ConfigurationId"" = p_configuration_id AND ""UserId"" = p_user_id
    ORDER BY ""IdentityId""
    OFFSET p_page_number::bigint * p_page_size LIMIT p_page_size
$$;";

    /// <summary>
    /// Each array element is a composite whose Id field carries the IdentityId to delete; an empty
    /// array deletes nothing.
    /// </summary>
    public static string DeleteItemsDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION DeleteItemsDomainFailedItemRetry(p_identity_ids identity_big_integer_postgre[])
RETURNS void LANGUAGE sql AS $$
    DELETE FROM ""DomainFailedItemRetry"" WHERE ""IdentityId"" IN (SELECT i.""Id"" FROM unnest(p_identity_ids) i)
$$;";

    /// <summary>
    /// Removes every row of the configuration whatever its user, rows with a NULL UserId included.
    /// </summary>
    public static string DeleteItemsForConfigurationDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION DeleteItemsForConfigurationDomainFailedItemRetry(p_configuration_id uuid)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM ""DomainFailedItemRetry"" WHERE ""ConfigurationId"" = p_configuration_id
$$;";

    /// <summary>
    /// Plain equality on UserId, so rows with a NULL UserId are never removed here, unlike the
    /// NULL-matching comparison the upsert uses.
    /// </summary>
    public static string DeleteItemsForUserDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION DeleteItemsForUserDomainFailedItemRetry(p_configuration_id uuid, p_user_id text)
RETURNS void LANGUAGE sql AS $$
    DELETE FROM ""DomainFailedItemRetry"" WHERE ""ConfigurationId"" = p_configuration_id AND ""UserId"" = p_user_id
$$;";

    /// <summary>
    /// One row per distinct user and item type; rows without a user are left out.
    /// </summary>
    public static string GetFailedItemTypesByUserDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION GetFailedItemTypesByUserDomainFailedItemRetry(p_configuration_id uuid)
RETURNS TABLE (""UserId"" text, ""MigrationItemType"" int) LANGUAGE sql STABLE AS $$
    SELECT DISTINCT f.""UserId"", f.""MigrationItemType"" FROM ""DomainFailedItemRetry"" f
    WHERE f.""ConfigurationId"" = p_configuration_id AND f.""UserId"" IS NOT NULL
$$;";

    /// <summary>
    /// A NULL p_user_id matches nothing, because the comparison is a plain equality.
    /// </summary>
    public static string GetFailedItemTypesForUserDomainFailedItemRetry() => @"
CREATE OR REPLACE FUNCTION GetFailedItemTypesForUserDomainFailedItemRetry(p_configuration_id uuid, p_user_id text)
RETURNS TABLE (""MigrationItemType"" int) LANGUAGE sql STABLE AS $$
    SELECT DISTINCT f.""MigrationItemType"" FROM ""DomainFailedItemRetry"" f
    WHERE f.""ConfigurationId"" = p_configuration_id AND f.""UserId"" = p_user_id
$$;";

    /// <summary>
    /// Each condition is "Column=value"; a record is returned when every condition holds.
    /// </summary>
    public static string GetByConditionInternalDocumentRecord() => @"
CREATE OR REPLACE FUNCTION GetByConditionInternalDocumentRecord(p_conditions text[])
RETURNS SETOF ""InternalDocumentRecord"" LANGUAGE sql STABLE AS $$
    SELECT r.* FROM ""InternalDocumentRecord"" r
    WHERE NOT EXISTS (SELECT 1 FROM unnest(p_conditions) c
        WHERE to_jsonb(r) ->> split_part(c, '=', 1) IS DISTINCT FROM substr(c, strpos(c, '=') + 1))
$$;";

    /// <summary>
    /// Every record of every user, in no set order, since there is no ORDER BY.
    /// </summary>
    public static string GetInternalDocumentMappings() => @"
CREATE OR REPLACE FUNCTION GetInternalDocumentMappings()
RETURNS SETOF ""InternalDocumentRecord"" LANGUAGE sql STABLE AS $$
    SELECT * FROM ""InternalDocumentRecord""
$$;";

    /// <summary>
    /// One record per source document of the user: the newest.
    /// </summary>
    public static string GetDeduplicatedInternalDocumentRecordsForUser() => @"
CREATE OR REPLACE FUNCTION GetDeduplicatedInternalDocumentRecordsForUser(p_user_id text)
RETURNS SETOF ""InternalDocumentRecord"" LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (""SourceId"") * FROM ""InternalDocumentRecord""
    WHERE ""UserId"" = p_user_id
    ORDER BY ""SourceId"", ""Timestamp"" DESC
$$;";

    /// <summary>
    /// Counts every record whose UserId equals the parameter, not only the newest per source that
    /// the deduplicating function returns.
    /// </summary>
    public static string CountInternalDocumentMappingsForUser() => @"
CREATE OR REPLACE FUNCTION CountInternalDocumentMappingsForUser(p_import_name text)
RETURNS bigint LANGUAGE sql STABLE AS $$
    SELECT count(*) FROM ""InternalDocumentRecord"" WHERE ""UserId"" = p_import_name
$$;";

    /// <summary>
    /// No WHERE clause, so the rows of all users are deleted, not one user's.
    /// </summary>
    public static string DeleteInternalDocumentMappings() => @"
CREATE OR REPLACE FUNCTION DeleteInternalDocumentMappings()
RETURNS void LANGUAGE sql AS $$
    DELETE FROM ""InternalDocumentRecord""
$$;";
}
