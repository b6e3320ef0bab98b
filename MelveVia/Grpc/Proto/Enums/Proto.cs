#pragma warning disable 8981

#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace MelveVia.Grpc.Proto.Enums {

  #region Enums
  /// <summary>Holder for enum 'RegistrationMessageType'.</summary>
  public enum RegistrationMessageType {
    /// <summary>
    /// Failed sits at zero, so a registration reply that never sets this field reads as Failed, and
    /// success has to be checked by comparing with Ok.
    /// </summary>
    [pbr::OriginalName("RegistrationMessageType_Failed")] Failed = 0,
    [pbr::OriginalName("RegistrationMessageType_OK")] Ok = 1,
  }

  /// <summary>Holder for enum 'Status'.</summary>
  public enum Status {
    /// <summary>
    /// The opposite of RegistrationMessageType: Ok is zero here. A message created with new and
    /// sent without assigning this field reports Ok to the receiver.
    /// </summary>
    [pbr::OriginalName("Status_OK")] Ok = 0,
    [pbr::OriginalName("Status_FAILED")] Failed = 1,
  }

  /// <summary>Holder for enum 'VolumeCapStatus'.</summary>
  public enum VolumeCapStatus {
    /// <summary>
    /// Off is zero, so an unset cap status reads as Off. The values run 0 to 5 without gaps, and a
    /// received 7 would arrive as (VolumeCapStatus)7, which matches no case label.
    /// </summary>
    [pbr::OriginalName("VolumeCapStatus_Off")] Off = 0,
    [pbr::OriginalName("VolumeCapStatus_Ok")] Ok = 1,
    [pbr::OriginalName("VolumeCapStatus_NearLimit")] NearLimit = 2,
    [pbr::OriginalName("VolumeCapStatus_OverLimitAllowed")] OverLimitAllowed = 3,
    [pbr::OriginalName("VolumeCapStatus_OverLimit")] OverLimit = 4,
    [pbr::OriginalName("VolumeCapStatus_Error")] Error = 5,
  }

  /// <summary>Holder for enum 'ResultStatus'.</summary>
  public enum ResultStatus {
    /// <summary>
    /// None at zero lets a receiver tell "no result yet" apart from every real outcome, which all
    /// use non-zero values.
    /// </summary>
    [pbr::OriginalName("ResultStatus_None")] None = 0,
    [pbr::OriginalName("ResultStatus_Stopped")] Stopped = 1,
    [pbr::OriginalName("ResultStatus_Success")] Success = 2,
    [pbr::OriginalName("ResultStatus_NonFatalErrors")] NonFatalErrors = 3,
    [pbr::OriginalName("ResultStatus_Failed")] Failed = 4,
  }

  /// <summary>Holder for enum 'EventLogLevel'.</summary>
  public enum EventLogLevel {
    /// <summary>
    /// Info to Fatal rise from 1 to 4, so a comparison such as level &gt;= EventLogLevel.Warning
    /// would select Warning, Error and Fatal. Unknown is 0 and falls below Info.
    /// </summary>
    [pbr::OriginalName("EventLogLevel_Unknown")] Unknown = 0,
    [pbr::OriginalName("EventLogLevel_Info")] Info = 1,
    [pbr::OriginalName("EventLogLevel_Warning")] Warning = 2,
    [pbr::OriginalName("EventLogLevel_Error")] Error = 3,
    [pbr::OriginalName("EventLogLevel_Fatal")] Fatal = 4,
  }

  /// <summary>Holder for enum 'ScheduleType'.</summary>
  public enum ScheduleType {
    /// <summary>
    /// DateTime is zero, so a schedule whose type field is left unset is read as the DateTime kind.
    /// </summary>
    [pbr::OriginalName("ScheduleType_DateTime")] DateTime = 0,
    [pbr::OriginalName("ScheduleType_WhenSpecificMigrationCompleted")] WhenSpecificMigrationCompleted = 1,
    [pbr::OriginalName("ScheduleType_WhenSpecificMigrationPercentCompleted")] WhenSpecificMigrationPercentCompleted = 2,
  }

  /// <summary>Holder for enum 'SecondaryServerStatus'.</summary>
  public enum SecondaryServerStatus {
    /// <summary>
    /// Ok is zero, so a status field that is absent reads as Ok rather than Offline.
    /// </summary>
    [pbr::OriginalName("SecondaryServerStatus_Ok")] Ok = 0,
    [pbr::OriginalName("SecondaryServerStatus_Warn")] Warn = 1,
    [pbr::OriginalName("SecondaryServerStatus_Offline")] Offline = 2,
    [pbr::OriginalName("SecondaryServerStatus_VersionDoesNotMatch")] VersionDoesNotMatch = 3,
  }

  /// <summary>Holder for enum 'MigrationProcessState'.</summary>
  public enum MigrationProcessState {
    /// <summary>
    /// Numeric order does not group the ending states: Stopping is 7, after Stopped (5) and Error
    /// (6). A range test such as state &gt;= Completed would catch Completed, Stopped, Error and
    /// Stopping together, so compare members one by one.
    /// </summary>
    [pbr::OriginalName("MigrationProcessState_None")] None = 0,
    [pbr::OriginalName("MigrationProcessState_PreparingData")] PreparingData = 1,
    [pbr::OriginalName("MigrationProcessState_Running")] Running = 2,
    [pbr::OriginalName("MigrationProcessState_Queueing")] Queueing = 3,
    [pbr::OriginalName("MigrationProcessState_Completed")] Completed = 4,
    [pbr::OriginalName("MigrationProcessState_Stopped")] Stopped = 5,
    [pbr::OriginalName("MigrationProcessState_Error")] Error = 6,
    [pbr::OriginalName("MigrationProcessState_Stopping")] Stopping = 7,
  }

  /// <summary>Holder for enum 'StopReason'.</summary>
  public enum StopReason {
    /// <summary>
    /// None at zero means a stop with no reason set reads as None, not as a user stop.
    /// </summary>
    [pbr::OriginalName("StopReason_None")] None = 0,
    [pbr::OriginalName("StopReason_UserStopMigration")] UserStopMigration = 1,
    [pbr::OriginalName("StopReason_ErrorCapLimitExceeded")] ErrorCapLimitExceeded = 2,
    [pbr::OriginalName("StopReason_ErrorRedisConnectionFailure")] ErrorRedisConnectionFailure = 3,
  }

  /// <summary>Holder for enum 'LargeFileUploadState'.</summary>
  public enum LargeFileUploadState {
    /// <summary>
    /// InProgress is zero, so an upload state that is never assigned reads as still in progress and
    /// never as Success or Failed.
    /// </summary>
    [pbr::OriginalName("LargeFileUploadState_InProgress")] InProgress = 0,
    [pbr::OriginalName("LargeFileUploadState_Success")] Success = 1,
    [pbr::OriginalName("LargeFileUploadState_Failed")] Failed = 2,
  }

  /// <summary>Holder for enum 'NotificationLevel'.</summary>
  public enum NotificationLevel {
    /// <summary>
    /// System is zero and is what an unset level reads as.
    /// </summary>
    [pbr::OriginalName("NotificationLevel_System")] System = 0,
    [pbr::OriginalName("NotificationLevel_Customer")] Customer = 1,
    [pbr::OriginalName("NotificationLevel_User")] User = 2,
  }

  /// <summary>Holder for enum 'ReadinessTestStatus'.</summary>
  public enum ReadinessTestStatus {
    /// <summary>
    /// These values step by ten, so an int between steps such as 15 names no member, and
    /// Enum.IsDefined returns false for it. The proto names use a TestStatus_ prefix, and the C#
    /// members keep it as TestStatusInfo and the rest.
    /// </summary>
    [pbr::OriginalName("TestStatus_Info")] TestStatusInfo = 0,
    [pbr::OriginalName("TestStatus_Success")] TestStatusSuccess = 10,
    [pbr::OriginalName("TestStatus_Warning")] TestStatusWarning = 20,
    [pbr::OriginalName("TestStatus_Failed")] TestStatusFailed = 30,
    [pbr::OriginalName("TestStatus_Progress")] TestStatusProgress = 40,
    [pbr::OriginalName("TestStatus_Stopped")] TestStatusStopped = 50,
  }

  /// <summary>Holder for enum 'TestConnectionStatus'.</summary>
  public enum TestConnectionStatus {
    /// <summary>
    /// Success is zero here, so a connection test reply without this field reads as Success.
    /// </summary>
    [pbr::OriginalName("TestConnectionStatus_Success")] Success = 0,
    [pbr::OriginalName("TestConnectionStatus_Failed")] Failed = 1,
    [pbr::OriginalName("TestConnectionStatus_InProgress")] InProgress = 2,
    [pbr::OriginalName("TestConnectionStatus_Warning")] Warning = 3,
  }

  /// <summary>Holder for enum 'TestConnectionType'.</summary>
  public enum TestConnectionType {
    /// <summary>
    /// Source is zero, so a request that leaves the type unset targets Source.
    /// </summary>
    [pbr::OriginalName("TestConnectionType_Source")] Source = 0,
    [pbr::OriginalName("TestConnectionType_Destination")] Destination = 1,
  }

  /// <summary>Holder for enum 'CheckExportMigrationHistoryState'.</summary>
  public enum CheckExportMigrationHistoryState {
    /// <summary>
    /// Uses the same six names and numbers as ExportMigrationHistoryFromRedisToSqliteState, but the
    /// two are separate types. An int cast between them keeps its meaning only while both lists
    /// stay aligned.
    /// </summary>
    [pbr::OriginalName("CheckExportMigrationHistoryState_None")] None = 0,
    [pbr::OriginalName("CheckExportMigrationHistoryState_InProgress")] InProgress = 1,
    [pbr::OriginalName("CheckExportMigrationHistoryState_Failed")] Failed = 2,
    [pbr::OriginalName("CheckExportMigrationHistoryState_Success")] Success = 3,
    [pbr::OriginalName("CheckExportMigrationHistoryState_AlreadyRunning")] AlreadyRunning = 4,
    [pbr::OriginalName("CheckExportMigrationHistoryState_OverallMigrationInQueueOrProgress")] OverallMigrationInQueueOrProgress = 5,
  }

  /// <summary>Holder for enum 'ExportMigrationHistoryFromRedisToSqliteState'.</summary>
  public enum ExportMigrationHistoryFromRedisToSqliteState {
    /// <summary>
    /// Mirrors CheckExportMigrationHistoryState value for value, from None = 0 to
    /// OverallMigrationInQueueOrProgress = 5.
    /// </summary>
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_None")] None = 0,
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_InProgress")] InProgress = 1,
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_Failed")] Failed = 2,
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_Success")] Success = 3,
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_AlreadyRunning")] AlreadyRunning = 4,
    [pbr::OriginalName("ExportMigrationHistoryFromRedisToSqliteState_OverallMigrationInQueueOrProgress")] OverallMigrationInQueueOrProgress = 5,
  }

  /// <summary>Holder for enum 'LicenceType'.</summary>
  public enum LicenceType {
    /// <summary>
    /// Trial and scan-only variants are separate members rather than flags. A test for the Standard
    /// family has to list 1, 3 and 5, and one for the Flamingo family 2, 4 and 6.
    /// </summary>
    [pbr::OriginalName("LicenceType_None")] None = 0,
    [pbr::OriginalName("LicenceType_Standard")] Standard = 1,
    [pbr::OriginalName("LicenceType_Flamingo")] Flamingo = 2,
    [pbr::OriginalName("LicenceType_StandardTrial")] StandardTrial = 3,
    [pbr::OriginalName("LicenceType_FlamingoTrial")] FlamingoTrial = 4,
    [pbr::OriginalName("LicenceType_StandardScanOnly")] StandardScanOnly = 5,
    [pbr::OriginalName("LicenceType_FlamingoScanOnly")] FlamingoScanOnly = 6,
  }

  /// <summary>Holder for enum 'InformationType'.</summary>
  public enum InformationType {
    /// <summary>
    /// None is zero, so a message with no information type set reads as None.
    /// </summary>
    [pbr::OriginalName("InformationType_None")] None = 0,
    [pbr::OriginalName("InformationType_GoogleMarketplaceNotInstalled")] GoogleMarketplaceNotInstalled = 1,
    [pbr::OriginalName("InformationType_GoogleMarketplaceRegrantPermission")] GoogleMarketplaceRegrantPermission = 2,
  }

  /// <summary>Holder for enum 'PendingOperation'.</summary>
  public enum PendingOperation {
    /// <summary>
    /// ProcessingHistoryAndLogs is its own value, 4, and not a combination. The enum has no Flags
    /// attribute, and OR-ing ProcessingMigrationLogs (2) with ProcessingMigrationHistory (3) gives
    /// 3, which is just ProcessingMigrationHistory.
    /// </summary>
    [pbr::OriginalName("PendingOperation_None")] None = 0,
    [pbr::OriginalName("PendingOperation_UnmoveableMigration")] UnmoveableMigration = 1,
    [pbr::OriginalName("PendingOperation_ProcessingMigrationLogs")] ProcessingMigrationLogs = 2,
    [pbr::OriginalName("PendingOperation_ProcessingMigrationHistory")] ProcessingMigrationHistory = 3,
    [pbr::OriginalName("PendingOperation_ProcessingHistoryAndLogs")] ProcessingHistoryAndLogs = 4,
  }

  /// <summary>Holder for enum 'ImportMigrationItemsState'.</summary>
  public enum ImportMigrationItemsState {
    /// <summary>
    /// None, InProgress and Completed run 0 to 2, so an unset state reads as None.
    /// </summary>
    [pbr::OriginalName("ImportMigrationItemsState_None")] None = 0,
    [pbr::OriginalName("ImportMigrationItemsState_InProgress")] InProgress = 1,
    [pbr::OriginalName("ImportMigrationItemsState_Completed")] Completed = 2,
  }

  /// <summary>Holder for enum 'MigrationReadinessStatus'.</summary>
  public enum MigrationReadinessStatus {
    /// <summary>
    /// These values also step by ten. None is 0, and Pending (60) and InProgress (70) lie
    /// numerically above Completed (10) and Failed (50), so the numbers do not rank progress.
    /// </summary>
    [pbr::OriginalName("MigrationReadinessStatus_None")] None = 0,
    [pbr::OriginalName("MigrationReadinessStatus_Completed")] Completed = 10,
    [pbr::OriginalName("MigrationReadinessStatus_CompletedWithWarnings")] CompletedWithWarnings = 20,
    [pbr::OriginalName("MigrationReadinessStatus_Cancelling")] Cancelling = 30,
    [pbr::OriginalName("MigrationReadinessStatus_Cancelled")] Cancelled = 40,
    [pbr::OriginalName("MigrationReadinessStatus_Failed")] Failed = 50,
    [pbr::OriginalName("MigrationReadinessStatus_Pending")] Pending = 60,
    [pbr::OriginalName("MigrationReadinessStatus_InProgress")] InProgress = 70,
    [pbr::OriginalName("MigrationReadinessStatus_ConfigurationChanged")] ConfigurationChanged = 80,
  }

  /// <summary>Holder for enum 'EnvironmentScannerStatus'.</summary>
  public enum EnvironmentScannerStatus {
    /// <summary>
    /// Stopping is 6, after Stopped at 5, so numeric order does not follow the order of these
    /// states either.
    /// </summary>
    [pbr::OriginalName("EnvironmentScannerStatus_None")] None = 0,
    [pbr::OriginalName("EnvironmentScannerStatus_Processing")] Processing = 1,
    [pbr::OriginalName("EnvironmentScannerStatus_UpdateStatistics")] UpdateStatistics = 2,
    [pbr::OriginalName("EnvironmentScannerStatus_Error")] Error = 3,
    [pbr::OriginalName("EnvironmentScannerStatus_Complete")] Complete = 4,
    [pbr::OriginalName("EnvironmentScannerStatus_Stopped")] Stopped = 5,
    [pbr::OriginalName("EnvironmentScannerStatus_Stopping")] Stopping = 6,
  }

  /// <summary>Holder for enum 'EnvironmentScanReportType'.</summary>
  public enum EnvironmentScanReportType {
    /// <summary>
    /// Undefined is zero and is what an unset report type reads as. The named types run 1 to 16
    /// without gaps.
    /// </summary>
    [pbr::OriginalName("EnvironmentScanReportType_Undefined")] Undefined = 0,
    [pbr::OriginalName("EnvironmentScanReportType_GoogleApps")] GoogleApps = 1,
    [pbr::OriginalName("EnvironmentScanReportType_FileSystem")] FileSystem = 2,
    [pbr::OriginalName("EnvironmentScanReportType_Box")] Box = 3,
    [pbr::OriginalName("EnvironmentScanReportType_Dropbox")] Dropbox = 4,
    [pbr::OriginalName("EnvironmentScanReportType_SharePoint")] SharePoint = 5,
    [pbr::OriginalName("EnvironmentScanReportType_Office365")] Office365 = 6,
    [pbr::OriginalName("EnvironmentScanReportType_Exchange")] Exchange = 7,
    [pbr::OriginalName("EnvironmentScanReportType_Imap")] Imap = 8,
    [pbr::OriginalName("EnvironmentScanReportType_ConsumerGmail")] ConsumerGmail = 9,
    [pbr::OriginalName("EnvironmentScanReportType_Zimbra")] Zimbra = 10,
    [pbr::OriginalName("EnvironmentScanReportType_Notes")] Notes = 11,
    [pbr::OriginalName("EnvironmentScanReportType_Pst")] Pst = 12,
    [pbr::OriginalName("EnvironmentScanReportType_ConsumerOutlook")] ConsumerOutlook = 13,
    [pbr::OriginalName("EnvironmentScanReportType_ConsumerYahoo")] ConsumerYahoo = 14,
    [pbr::OriginalName("EnvironmentScanReportType_HostedExchange")] HostedExchange = 15,
    [pbr::OriginalName("EnvironmentScanReportType_GroupWise")] GroupWise = 16,
  }

  /// <summary>Holder for enum 'GenerateReportState'.</summary>
  public enum GenerateReportState {
    /// <summary>
    /// Completed is zero, so a reply that omits this field reads as Completed rather than as a
    /// failure.
    /// </summary>
    [pbr::OriginalName("GenerateReportState_Completed")] Completed = 0,
    [pbr::OriginalName("GenerateReportState_Failure")] Failure = 1,
    [pbr::OriginalName("GenerateReportState_FailureBigSize")] FailureBigSize = 2,
  }

  /// <summary>Holder for enum 'MigrationResultType'.</summary>
  public enum MigrationResultType {
    /// <summary>
    /// Success is zero, so an unset result type reads as Success.
    /// </summary>
    [pbr::OriginalName("MigrationResultType_Success")] Success = 0,
    [pbr::OriginalName("MigrationResultType_Warning")] Warning = 1,
    [pbr::OriginalName("MigrationResultType_Failure")] Failure = 2,
  }

  /// <summary>Holder for enum 'ScanSourceOption'.</summary>
  public enum ScanSourceOption {
    /// <summary>
    /// Both is zero, so leaving the option unset scans both email and files.
    /// </summary>
    [pbr::OriginalName("ScanSourceOption_Both")] Both = 0,
    [pbr::OriginalName("ScanSourceOption_Email")] Email = 1,
    [pbr::OriginalName("ScanSourceOption_File")] File = 2,
  }

  /// <summary>Holder for enum 'EnvironmentScanType'.</summary>
  public enum EnvironmentScanType {
    /// <summary>
    /// AllItems is zero, so the default scan covers all items rather than only those selected to
    /// migrate.
    /// </summary>
    [pbr::OriginalName("EnvironmentScanType_AllItems")] AllItems = 0,
    [pbr::OriginalName("EnvironmentScanType_SelectedToMigrateItems")] SelectedToMigrateItems = 1,
  }

  /// <summary>Holder for enum 'ScriptType'.</summary>
  public enum ScriptType {
    /// <summary>
    /// EmbeddedResource is zero and is what an unset script type reads as.
    /// </summary>
    [pbr::OriginalName("ScriptType_EmbeddedResource")] EmbeddedResource = 0,
    [pbr::OriginalName("ScriptType_Script")] Script = 1,
  }

  #endregion

}

#endregion Designer generated code
