/*
 * Builds SQL text for the environment scan statistics in two dialects, SQL Server and SQLite,
 * chosen by the database type given at construction. Count queries return a single column named by
 * COUNT_FIELD. Summary queries return one page of rows and leave @PageIndex and @PageSize for the
 * caller to bind. Nullable text columns are wrapped by SqlExpression to yield a placeholder, and
 * numeric totals by COALESCE to yield 0. A database type other than the two listed makes each
 * query method throw NotSupportedException when it is called, not when the builder is constructed.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using System;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics
{
    public class EnvironmentScanQueryBuilder
    {
        /// <summary>
        /// The database type is fixed for the life of the builder, and every public query method
        /// switches on it.
        /// </summary>
        private readonly CmtDbType _dbType;

        public EnvironmentScanQueryBuilder(CmtDbType cmtDbType)
        {
            _dbType = cmtDbType;
        }

        /// <summary>
        /// This is the alias given to the single column of each count query, so a reader can look
        /// the value up by the same name in both dialects.
        /// </summary>
        public const string COUNT_FIELD = "Count";

        /// <summary>
        /// Counts distinct FolderPathId values among FoldersToScan rows with FoldersScanned = 0.
        /// For example, three unscanned rows sharing one path id plus one unscanned row with
        /// another id give 2.
        /// </summary>
        public string UniqueFoldersCountQuery()
        {
            switch (_dbType)
            {
                // SQL Server's alias = expression form and SQLite's expression AS alias both name
                // the result column Count.
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT(DISTINCT [FoldersToScan].FolderPathId)
                        FROM [FoldersToScan]
                        WHERE [FoldersToScan].FoldersScanned = 0";
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT(DISTINCT [FoldersToScan].FolderPathId) as {COUNT_FIELD}
                        FROM [FoldersToScan]
                        WHERE [FoldersToScan].FoldersScanned = 0";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts every ScanErrors row with no filter, so one file with two recorded errors adds 2.
        /// </summary>
        public string FileErrorsCountQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT (*)
                        FROM [ScanErrors]";
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT (*) as {COUNT_FIELD}
                        FROM [ScanErrors]";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts RetryUsers rows whose Retry flag is NULL or set. Only rows with the flag
        /// explicitly 0 are excluded, so an unset flag counts as a retry.
        /// </summary>
        public string FileUserErrorsCountQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT(*)
                        FROM [RetryUsers]
                        WHERE [RetryUsers].[Retry] IS NULL OR [RetryUsers].[Retry] = 1";
                // SQLite's true keyword evaluates to 1, which matches the MSSQL branch's = 1.
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT(*) as {COUNT_FIELD}
                        FROM [RetryUsers]
                        WHERE [RetryUsers].[Retry] IS NULL OR [RetryUsers].[Retry] = true";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The fixed user columns come first, then a set that depends on reportType, then the
        /// dialect-specific FROM, filter and paging. The added columns carry no alias, so only
        /// their order tells them apart. A report type without a case adds no extra columns.
        /// </summary>
        public string FileSummaryQuery(EnvironmentScanReportType reportType)
        {
            var queryBuilder = new StringBuilder();

            // As in EmailSummaryQuery, a NULL text column comes back as its placeholder, a NULL
            // total as 0, and the id columns as they are.
            queryBuilder.Append($@"SELECT [ExportUsers].[UserGUID]");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[UserName]", EnvNullValue.UserNameNullValue)} ");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[Email]", EnvNullValue.UserNameNullValue)} ");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[Department]", EnvNullValue.DepartmentNullValue)} ");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[Title]", EnvNullValue.TitleNullValue)} ");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[Manager]", EnvNullValue.ManagerNullValue)} ");
            queryBuilder.Append(", ");
            queryBuilder.Append($@"{SqlExpression(@"[ExportUsers].[ManagerEmail]", EnvNullValue.ManagerEmailNullValue)} ");
            queryBuilder.Append(", ");
            // PreferredLanguage goes through REPLACE instead of SqlExpression. Each double-quote
            // character in the stored value is replaced by the language placeholder text.
            queryBuilder.Append($@"{ReplaceSingleQuotationMark(@"[ExportUsers].[PreferredLanguage]", EnvNullValue.LanguageNullValue)} ");

            // SharePoint types get all ten counters, Dropbox gets seven, and FileSystem and Box
            // get the same four. GoogleDrive gets the two path lengths plus three id columns.
            switch (reportType)
            {
                case EnvironmentScanReportType.SharePoint:
                case EnvironmentScanReportType.SharepointOneDrive:
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalItemsCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFoldersCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFilesCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFileErrorsCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFileErrorsPercentage], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalMappingErrorsCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ShortestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[LongestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ScanContinuousErrors], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0) ");
                    break;
                // The three id columns are selected without COALESCE, so a NULL id comes back as
                // NULL.
                case EnvironmentScanReportType.GoogleDrive:
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ShortestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[LongestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"[ExportUsers].[AppId] ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"[ExportUsers].[ClientAppInstanceId] ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"[ExportUsers].[NewGuid] ");
                    break;
                case EnvironmentScanReportType.Dropbox:
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalItemsCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFoldersCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalFilesCount], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ShortestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[LongestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ScanContinuousErrors], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0) ");
                    break;
                case EnvironmentScanReportType.FileSystem:
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ShortestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[LongestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ScanContinuousErrors], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0) ");
                    break;
                case EnvironmentScanReportType.Box:
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ShortestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[LongestItemPath], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[ScanContinuousErrors], 0) ");
                    queryBuilder.Append(", ");
                    queryBuilder.Append($@"COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0) ");
                    break;
            }

            // The IN subquery keeps only users with TotalFilesCount > 0. A NULL count fails that
            // comparison, so such users are left out even though the select list would show 0 for
            // them.
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    // OFFSET skips @PageIndex rows, so @PageIndex is a row count, and FETCH
                    // returns up to @PageSize + 1 rows. With 100 and 50 this yields rows 101 to
                    // 151 in UserName order.
                    queryBuilder.Append(@"
                        FROM [ExportUsers]
                        WHERE [ExportUsers].[UserGUID] IN(
                            SELECT [ExportUsers].[UserGUID]
                            FROM [ExportUsers]
                            WHERE [ExportUsers].[TotalFilesCount] > 0
                        )
                        ORDER BY [ExportUsers].[UserName]
                        OFFSET @PageIndex ROWS FETCH NEXT @PageSize + 1 ROWS ONLY");
                    break;
                case CmtDbType.SQLITE:
                    // LIMIT @PageIndex, @PageSize skips @PageIndex rows and returns up to
                    // @PageSize. The same 100 and 50 yield rows 101 to 150.
                    queryBuilder.Append(@"
                        FROM [ExportUsers]
                        WHERE [ExportUsers].[UserGUID] IN(
                            SELECT [ExportUsers].[UserGUID]
                            FROM [ExportUsers]
                            WHERE [ExportUsers].[TotalFilesCount] > 0
                        )
                        ORDER BY [ExportUsers].[UserName]
                        LIMIT @PageIndex, @PageSize");
                    break;
                default:
                    throw new NotSupportedException();
            }
            // The returned text still contains the @PageIndex and @PageSize parameters, which must
            // be bound before it runs.
            return queryBuilder.ToString();
        }

        /// <summary>
        /// Returns the same user columns and ten counters as the SharePoint branch of
        /// FileSummaryQuery, whatever the report type, with the same user filter and paging. Here
        /// PreferredLanguage is coalesced to its placeholder rather than passed through REPLACE.
        /// </summary>
        public string EmailSummaryQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT [ExportUsers].[UserGUID], {SqlExpression(@"[ExportUsers].[UserName]", EnvNullValue.UserNameNullValue)}, {SqlExpression(@"[ExportUsers].[Email]", EnvNullValue.UserNameNullValue)},
                        {SqlExpression(@"[ExportUsers].[Department]", EnvNullValue.DepartmentNullValue)}, {SqlExpression(@"[ExportUsers].[Title]", EnvNullValue.TitleNullValue)}, {SqlExpression(@"[ExportUsers].[Manager]", EnvNullValue.ManagerNullValue)},
                        {SqlExpression(@"[ExportUsers].[ManagerEmail]", EnvNullValue.ManagerEmailNullValue)}, {SqlExpression(@"[ExportUsers].[PreferredLanguage]", EnvNullValue.LanguageNullValue)},
                        COALESCE([ExportUsers].[TotalItemsCount], 0), COALESCE([ExportUsers].[TotalFoldersCount], 0), COALESCE([ExportUsers].[TotalFilesCount], 0), COALESCE([ExportUsers].[TotalFileErrorsCount], 0), COALESCE([ExportUsers].[TotalFileErrorsPercentage], 0), COALESCE([ExportUsers].[TotalMappingErrorsCount], 0), COALESCE([ExportUsers].[ShortestItemPath], 0), COALESCE([ExportUsers].[LongestItemPath], 0), COALESCE([ExportUsers].[ScanContinuousErrors], 0), COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0)
                        FROM [ExportUsers]
                        WHERE [ExportUsers].[UserGUID] IN(
                            SELECT [ExportUsers].[UserGUID]
                            FROM [ExportUsers]
                            WHERE [ExportUsers].[TotalFilesCount] > 0
                        )
                        ORDER BY [ExportUsers].[UserName]
                        OFFSET @PageIndex ROWS FETCH NEXT @PageSize + 1 ROWS ONLY";
                // The SQLite text differs from the MSSQL text only in its paging clause.
                case CmtDbType.SQLITE:
                    return $@"SELECT [ExportUsers].[UserGUID], {SqlExpression(@"[ExportUsers].[UserName]", EnvNullValue.UserNameNullValue)}, {SqlExpression(@"[ExportUsers].[Email]", EnvNullValue.UserNameNullValue)},
                        {SqlExpression(@"[ExportUsers].[Department]", EnvNullValue.DepartmentNullValue)}, {SqlExpression(@"[ExportUsers].[Title]", EnvNullValue.TitleNullValue)}, {SqlExpression(@"[ExportUsers].[Manager]", EnvNullValue.ManagerNullValue)},
                        {SqlExpression(@"[ExportUsers].[ManagerEmail]", EnvNullValue.ManagerEmailNullValue)}, {SqlExpression(@"[ExportUsers].[PreferredLanguage]", EnvNullValue.LanguageNullValue)},
                        COALESCE([ExportUsers].[TotalItemsCount], 0), COALESCE([ExportUsers].[TotalFoldersCount], 0), COALESCE([ExportUsers].[TotalFilesCount], 0), COALESCE([ExportUsers].[TotalFileErrorsCount], 0), COALESCE([ExportUsers].[TotalFileErrorsPercentage], 0), COALESCE([ExportUsers].[TotalMappingErrorsCount], 0), COALESCE([ExportUsers].[ShortestItemPath], 0), COALESCE([ExportUsers].[LongestItemPath], 0), COALESCE([ExportUsers].[ScanContinuousErrors], 0), COALESCE([ExportUsers].[TotalUnsupportedCharacterErrorCount], 0)
                        FROM [ExportUsers]
                        WHERE [ExportUsers].[UserGUID] IN(
                            SELECT [ExportUsers].[UserGUID]
                            FROM [ExportUsers]
                            WHERE [ExportUsers].[TotalFilesCount] > 0
                        )
                        ORDER BY [ExportUsers].[UserName]
                        LIMIT @PageIndex, @PageSize";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Pages through FileVersions ordered by Id, so each page follows the id sequence. The text
        /// columns are coalesced to their placeholders, while FilePath, ParentFolderPath, Length,
        /// SourceType and both dates are returned as stored.
        /// </summary>
        public string UniqueFilesSummaryQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT [FileVersions].[FilePath], {SqlExpression(@"[FileVersions].[FileName]", EnvNullValue.FileNameNullValue)},
                        [FileVersions].[ParentFolderPath], {SqlExpression(@"[FileVersions].[FileType]", EnvNullValue.FileTypeNullValue)},
                        [FileVersions].[Length], [FileVersions].[SourceType], {SqlExpression(@"[FileVersions].[Title]", EnvNullValue.TitleNullValue)},
                        {SqlExpression(@"[FileVersions].[CreatedBy]", EnvNullValue.CreatedByNullValue)}, {SqlExpression(@"[FileVersions].[CheckedOutTo]", EnvNullValue.CheckedOutToNullValue)},
                        {SqlExpression(@"[FileVersions].[ModifiedBy]", EnvNullValue.ModifiedByNullValue)}, [FileVersions].[CreatedDateTime], [FileVersions].[ModifiedDateTime],
                        {SqlExpression(@"[FileVersions].[CreatedById]", EnvNullValue.CreatedByIdNullValue)}, {SqlExpression(@"[FileVersions].[ModifiedById]", EnvNullValue.ModifiedByIdNullValue)}
                        FROM [FileVersions]
                        ORDER BY [FileVersions].[Id]
                        OFFSET @PageIndex ROWS FETCH NEXT @PageSize + 1 ROWS ONLY";
                case CmtDbType.SQLITE:
                    return $@"SELECT [FileVersions].[FilePath], {SqlExpression(@"[FileVersions].[FileName]", EnvNullValue.FileNameNullValue)},
                        [FileVersions].[ParentFolderPath], {SqlExpression(@"[FileVersions].[FileType]", EnvNullValue.FileTypeNullValue)},
                        [FileVersions].[Length], [FileVersions].[SourceType], {SqlExpression(@"[FileVersions].[Title]", EnvNullValue.TitleNullValue)},
                        {SqlExpression(@"[FileVersions].[CreatedBy]", EnvNullValue.CreatedByNullValue)}, {SqlExpression(@"[FileVersions].[CheckedOutTo]", EnvNullValue.CheckedOutToNullValue)},
                        {SqlExpression(@"[FileVersions].[ModifiedBy]", EnvNullValue.ModifiedByNullValue)}, [FileVersions].[CreatedDateTime], [FileVersions].[ModifiedDateTime],
                        {SqlExpression(@"[FileVersions].[CreatedById]", EnvNullValue.CreatedByIdNullValue)}, {SqlExpression(@"[FileVersions].[ModifiedById]", EnvNullValue.ModifiedByIdNullValue)}
                        FROM [FileVersions]
                        ORDER BY [FileVersions].[Id]
                        LIMIT @PageIndex, @PageSize";
                default:
                    throw new NotSupportedException();
            }
        }
        
        /// <summary>
        /// Lists the file name, user name and parent folder wherever an access row has ItemLimitMet
        /// &gt; 0. A file flagged for two users appears twice, once per user. The inner joins drop
        /// access rows whose file or user row is absent.
        /// </summary>
        public string IsItemLimitMetQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT [FileVersions].[FileName], [ExportUsers].[UserName], [FileVersions].[ParentFolderPath]
                        FROM [FileVersions]
                        INNER JOIN [FileUserAccessProps] ON [FileVersions].[Id] = [FileUserAccessProps].[FileVersionId]
                        INNER JOIN [ExportUsers] ON [FileUserAccessProps].[ExportUserId] = [ExportUsers].[Id]
                        WHERE [FileUserAccessProps].[ItemLimitMet] > 0
                        ORDER BY [FileVersions].[Id]
                        OFFSET @PageIndex ROWS FETCH NEXT @PageSize + 1 ROWS ONLY";
                // Only the paging clause differs from the MSSQL text.
                case CmtDbType.SQLITE:
                    return $@"SELECT [FileVersions].[FileName], [ExportUsers].[UserName], [FileVersions].[ParentFolderPath]
                        FROM [FileVersions]
                        INNER JOIN [FileUserAccessProps] ON [FileVersions].[Id] = [FileUserAccessProps].[FileVersionId]
                        INNER JOIN [ExportUsers] ON [FileUserAccessProps].[ExportUserId] = [ExportUsers].[Id]
                        WHERE [FileUserAccessProps].[ItemLimitMet] > 0
                        ORDER BY [FileVersions].[Id]
                        LIMIT @PageIndex, @PageSize";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts distinct folder paths that have at least one MailFolderProps row with
        /// MigrationPass false, joining through ExportionProps to reach the path. A path with
        /// several failed folder rows counts once.
        /// </summary>
        public string EmailFoldersCountQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT(DISTINCT [FolderPaths].[Id])
                        FROM [MailFolderProps]
                        INNER JOIN [ExportionProps] ON [MailFolderProps].[ExportionPropsId]=[ExportionProps].[Id]
                        INNER JOIN [FolderPaths] ON [ExportionProps].[FolderPathId]=[FolderPaths].[Id]
                        WHERE [MailFolderProps].[MigrationPass] = 0";
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT(DISTINCT [FolderPaths].[Id]) as {COUNT_FIELD}
                        FROM [MailFolderProps]
                        INNER JOIN [ExportionProps] ON [MailFolderProps].[ExportionPropsId]=[ExportionProps].[Id]
                        INNER JOIN [FolderPaths] ON [ExportionProps].[FolderPathId]=[FolderPaths].[Id]
                        WHERE [MailFolderProps].[MigrationPass] = false";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Counts every failed MailItemProps row, but only those linked to an existing
        /// ExportionProps row.
        /// </summary>
        public string EmailErrorsCountQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT(*)
                        FROM [MailItemProps]
                        INNER JOIN [ExportionProps] ON [MailItemProps].[ExportionPropsId] = [ExportionProps].[Id]
                        WHERE [MailItemProps].[MigrationPass] = 0";
                // The false keyword is 0 in SQLite, matching the MSSQL branch's = 0.
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT(*) as {COUNT_FIELD} 
                        FROM [MailItemProps]
                        INNER JOIN [ExportionProps] ON [MailItemProps].[ExportionPropsId] = [ExportionProps].[Id]
                        WHERE [MailItemProps].[MigrationPass] = false";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The derived table UniqueItems groups failed rows by ItemId and ExportionPropsId, so each
        /// item counts once per ExportionPropsId. For example, three failed rows for one item under
        /// one ExportionPropsId plus one row for another item give 2 here but 4 in
        /// EmailErrorsCountQuery.
        /// </summary>
        public string EmailUserErrorsCountQuery()
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"SELECT {COUNT_FIELD} = COUNT(*)
                        FROM (
                            SELECT [MailItemProps].[ItemId], [MailItemProps].[ExportionPropsId]
                            FROM [MailItemProps]
                            WHERE [MailItemProps].[MigrationPass] = 0
                            GROUP BY [MailItemProps].[ItemId], [MailItemProps].[ExportionPropsId]
                        ) AS [UniqueItems]
                        INNER JOIN [ExportionProps] ON [UniqueItems].[ExportionPropsId] = [ExportionProps].[Id]";
                case CmtDbType.SQLITE:
                    return $@"SELECT COUNT(*) as {COUNT_FIELD} 
                        FROM (
                            SELECT [MailItemProps].[ItemId], [MailItemProps].[ExportionPropsId]
                            FROM [MailItemProps]
                            WHERE [MailItemProps].[MigrationPass] = false
                            GROUP BY [MailItemProps].[ItemId], [MailItemProps].[ExportionPropsId]
                        ) AS [UniqueItems]
                        INNER JOIN [ExportionProps] ON [UniqueItems].[ExportionPropsId] = [ExportionProps].[Id]";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Wraps field so that a NULL comes back as valueIfNull, written as a SQL string literal.
        /// COALESCE and IFNULL both return their first non-NULL argument, so the two branches give
        /// the same result.
        /// </summary>
        private string SqlExpression(string field, string valueIfNull)
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"COALESCE({field}, '{valueIfNull}')";
                case CmtDbType.SQLITE:
                    return $@"IFNULL({field}, '{valueIfNull}')";
                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// In a verbatim C# string "" produces one double quote, so the SQL reads REPLACE(column,
        /// '"', 'text'). Every double quote in the column value is swapped for
        /// newTextRepresentation, and the two dialects receive identical text.
        /// </summary>
        private string ReplaceSingleQuotationMark(string texToSubstitute, string newTextRepresentation)
        {
            switch (_dbType)
            {
                case CmtDbType.MSSQL:
                    return $@"REPLACE({texToSubstitute}, '""', '{newTextRepresentation}')";
                case CmtDbType.SQLITE:
                    return $@"REPLACE({texToSubstitute}, '""', '{newTextRepresentation}')";
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
