/*
 * Lists the events that can be pushed toward a browser client, one asynchronous method per event.
 * Twelve of the sixteen methods take a single model as their payload. Callers can await the
 * returned Task for each event.
 */
using System.Threading.Tasks;

using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Events;

namespace MelveVia.Grpc.Common.Interfaces
{
    public interface IWebEventsToBrowser
    {
        Task OnMigrationStateChanged(OverallMigrationStateInfo state);
        Task OnNewNotification(NewNotificationInfo notification);
        /// <summary>
        /// Carries no payload; only the fact that the event happened.
        /// </summary>
        Task OnSlavesUpdated();
        Task OnGenerateReportCompleted(GenerateReportCompletedInfo info);
        Task OnProjectConfigurationChanged(ProjectConfigurationChangedInfo info);
        Task OnExportRedisMigrationHistoryCompleted(ExportRedisMigrationHistoryCompletedInfo info);
        Task OnEnvironmentScanStateChanged(EnvironmentScanStateChangedInfo info);
        Task OnPowerShellStopped(PowerShellEventResult request);
        Task OnArchivedProjectDeleted(ArchivedProjectDeletedInfo archivedProjectDeleted);
        Task OnMigrationReadinessComplete(MigrationReadinessEventResult eventResult);
        /// <summary>
        /// Uses the same result type as the completion event above, so both phases share one model.
        /// </summary>
        Task OnMigrationReadinessPolling(MigrationReadinessEventResult eventResult);
        Task OnProjectRenamed(string projectName);
        Task OnProjectDeleted();
        /// <summary>
        /// Sends the validity flag and message as plain values instead of a model.
        /// </summary>
        Task OnLicenseApplied(bool licenseIsValid, string licenseMessage);
        Task OnOfficeDelegatedOAuth2Completed(OfficeDelegatedOAuth2CompletedEvent eventResult);
        Task OnLargeFileUploadCompleted(LargeFileUploadCompletedEventArgs eventResult);
    }
}
