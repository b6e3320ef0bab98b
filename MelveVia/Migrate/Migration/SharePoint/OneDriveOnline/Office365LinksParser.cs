/*
 * Records permission export failures for one user's import and explains their cause. The public
 * ExportDocuments call hands off to RewritePermissions. When a permission cannot be exported,
 * LogPermissionExportError raises the user's failure counter and saves an error item. The item's
 * reason comes from GetExceptionReason, which uses IsAccessDenied to look for an HTTP 403 anywhere
 * in the exception chain. Any error thrown while recording the failure is logged as a warning and
 * not passed on, so the caller keeps going.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.Kiota.Abstractions;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.OneDriveOnline
{
    public sealed partial class Office365LinksParser : IDisposable
    {
        private static readonly Logger logger = LogManager.GetLogger("MelveVia.Migrate.Migration.SharePoint.OneDrive.Office365LinksParser");

        private readonly MelveVia.Migrate.Migration.Core.Configuration configuration;

        private readonly UserConfiguration user;

        private readonly IUserStatistics statistics;

        private readonly IImportMonitor monitor;

        private readonly IGraphService graphService;

        private readonly Func<IEnumerable<string>> driveIdProvider;

        private readonly string sanitizedErrorMessageImportName;

        public Office365LinksParser(
            MelveVia.Migrate.Migration.Core.Configuration configuration,
            UserConfiguration user,
            IUserStatistics statistics,
            IImportMonitor monitor,
            IGraphService graphService,
            Func<IEnumerable<string>> driveIdProvider)
        {
            // Null dependencies are rejected here, so no later member needs to check for null.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(user, nameof(user));
            ThrowIf.Argument.IsNull(statistics, nameof(statistics));
            ThrowIf.Argument.IsNull(monitor, nameof(monitor));
            ThrowIf.Argument.IsNull(graphService, nameof(graphService));
            ThrowIf.Argument.IsNull(driveIdProvider, nameof(driveIdProvider));

            this.configuration = configuration;
            this.user = user;
            this.statistics = statistics;
            this.monitor = monitor;
            this.graphService = graphService;
            this.driveIdProvider = driveIdProvider;
            // Error item names are built from the import name captured here, not read again from
            // the user later.
            this.sanitizedErrorMessageImportName = user.ImportName;
        }

        public void ExportDocuments()
        {
            this.RewritePermissions();
        }

        /// <summary>
        /// Builds the result export first and raises the counter before saving. If
        /// GetItemResultExport throws, nothing is counted. If SaveItemError throws, the failure has
        /// already been counted.
        /// </summary>
        private void LogPermissionExportError(string objectId, Exception ex)
        {
            try
            {
                var itemName = $"Permission for '{objectId}' in '{this.sanitizedErrorMessageImportName}'";

                var msgExport = ItemExporterBase.GetItemResultExport(
                    this.configuration,
                    itemName,
                    this.user.ImportName,
                    MessageType.Error);

                this.statistics.LinkParserExportFailure++;

                ItemExporterBase.SaveItemError(
                    msgExport,
                    itemName,
                    MessageType.Error,
                    new SharePointExporterException($"Failed to export permissions for '{objectId}' of '{this.user.ExportName}', {GetExceptionReason(ex)}", ex),
                    null);
            }
            catch (Exception loggingEx)
            {
                logger.Warn(loggingEx, "Failed to record permission export error for object '{0}'", objectId);
            }
        }

        /// <summary>
        /// Only the access-denied case gets a specific reason. Every other exception points the
        /// reader to the log files.
        /// </summary>
        private static string GetExceptionReason(Exception ex)
        {
            if (IsAccessDenied(ex))
            {
                return "access denied because it's an Exchange object.";
            }

            return "see log files for more information.";
        }

        /// <summary>
        /// Walks from the outer exception through each InnerException and stops at the first match.
        /// For example, an InvalidOperationException wrapping an ApiException with
        /// ResponseStatusCode 403 returns true. A null exception returns false.
        /// </summary>
        private static bool IsAccessDenied(Exception ex)
        {
            for (var current = ex; current != null; current = current.InnerException)
            {
                if (current is ApiException apiEx && 403.Equals(apiEx.ResponseStatusCode))
                {
                    return true;
                }
            }

            return false;
        }

        public void Dispose()
        {
        }
    }
}
