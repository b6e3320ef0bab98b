using System;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
namespace MelveVia.Migrate.Migration.Google.Vault
{
    using Export = global::Google.Apis.Vault.v1.Data.Export;

    /// <summary>
    /// The export half of the Vault exporter: one search of one corpus becomes a matter with an
    /// export, which is polled until Vault has written its files, and the files are then processed.
    /// </summary>
    public partial class GoogleVaultExporter
    {
        private void EmailVaultExport(
            IGoogleVaultExportFileProcessor exportFileProcessor,
            DateTime fromDate,
            DateTime toDate,
            string corpus,
            string searchTerm,
            VaultMigrationType migrationType,
            Action<IGoogleVaultExportFileProcessor, ProcessedExportInfo, bool> processStreams)
        {
            VaultExportSearchQuery query = mVaultExportSearchQueryBuilder.BuildExportSearchQuery(
                mConfiguration, fromDate, toDate, corpus, searchTerm, mEmailAddress);
            if (query == null)
            {
                mLog.Info("No {MigrationType} export for {EmailAddress}: the date range {FromDate} - {ToDate} is empty",
                    migrationType, mEmailAddress, fromDate, toDate);
                return;
            }

            mUserStatistics.UpdateStatus($"Creating Vault {migrationType} export", MigrationState.InProgress);
            InternalMatter matter = mRequestManager.CreateMatter(mTaskName, query);
            Export export = WaitForExport(matter.MatterId, matter.GetExportId());

            ProcessedExportInfo processedExportInfo = mExportFileProcessorCommon.BuildExportInfo(corpus, export, exportFileProcessor);
            processStreams(exportFileProcessor, processedExportInfo, migrationType == VaultMigrationType.Chat);
        }

        /// <summary>
        /// Polls the export every GoogleVaultExportPollingInterval seconds until it is completed; a
        /// failed or vanished export stops the run.
        /// </summary>
        private Export WaitForExport(string matterId, string exportId)
        {
            int pollingSeconds = Math.Max(1, mConfiguration.GoogleVaultExportPollingInterval);
            while (true)
            {
                Export export = mRequestManager.GetExport(matterId, exportId);
                switch (export?.Status)
                {
                    case "COMPLETED":
                        return export;
                    case null:
                    case "FAILED":
                        throw new GoogleVaultExportException($"Vault export {exportId} of matter {matterId} failed ({export?.Status ?? "not found"})");
                }

                mUserStatistics.UpdateStatus($"Waiting for Vault export {export.Name}", MigrationState.InProgress);
                Thread.Sleep(TimeSpan.FromSeconds(pollingSeconds));
            }
        }
    }
}
