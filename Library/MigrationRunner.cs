using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Amazon;
using MelveVia.Migrate.Migration.Azure;
using MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.ConfigProvider;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Metrics;
using MelveVia.Migrate.Migration.Core.MetricsLogging;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.ExchangeWS;
using MelveVia.Migrate.Migration.FileSystem;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.Google.CloudStorage;
using MelveVia.Migrate.Migration.Imap;
using MelveVia.Migrate.Migration.MailArchive;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Pst;
using MelveVia.Migrate.Migration.SharePoint;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;
using NLog.Config;
using NLog.Targets;
using StackExchange.Redis;
using ObbeNo.Common.Extensions;

/// <summary>
///     Orchestrates a single user migration: resolves the app user, applies platform-specific configuration,
///     selects the exporter, and runs the export flow while managing periodic metrics logging and
///     throttling notifications.
/// </summary>
internal sealed class MigrationRunner
{
	/// <summary>
	/// Always overwritten by the constructor, so the worker options decide the value, not this
	/// initialiser.
	/// </summary>
	private readonly UserConfiguration user;
	private readonly Configuration configuration;
	private readonly bool dummyPlatformEnabled;
	private readonly bool throttlingNotificationsEnabled = true;
	private readonly int ramMetricsLoggingIntervalSeconds;
	private readonly int redisMetricsLoggingIntervalSeconds;
	/// <summary>
	/// Created only in StartMetricsLogging. They stay null when metrics logging was skipped, and
	/// StopMetricsLogging relies on that.
	/// </summary>
	private CancellationTokenSource ramMetricsCancellation;
	private CancellationTokenSource redisMetricsCancellation;
	private static readonly Logger Log = LogManager.GetLogger("MelveVia.MigrationWorker");

	/// <summary>
	///     Creates the migration runner and performs the pre-export setup: loads configuration, creates required
	///     folders, locates the processing user, applies deprovisioning and parallel-migration overrides, and logs
	///     the run summary and any configuration drift.
	/// </summary>
	/// <param name="batchRequestMessage">Worker options for this run; must not be <c>null</c>.</param>
	/// <exception cref="ArgumentNullException"><paramref name="batchRequestMessage" /> is <c>null</c>.</exception>
	/// <exception cref="Exception">The processing user cannot be located in the loaded configuration.</exception>
	public MigrationRunner(WorkerOptions batchRequestMessage)
	{
		ThrowIf.Argument.IsNull(batchRequestMessage, "batchRequestMessage");
		string userName = batchRequestMessage.Name;
		dummyPlatformEnabled = batchRequestMessage.FeatureDummyPlatformEnabled;
		throttlingNotificationsEnabled = batchRequestMessage.FeatureThrottlingNotificationsEnabled;
		ramMetricsLoggingIntervalSeconds = batchRequestMessage.RamMetricsLoggingIntervalSeconds;
		redisMetricsLoggingIntervalSeconds = batchRequestMessage.RedisMetricsLoggingIntervalSeconds;

		configuration = DIProvider.Resolve<IConfigurationProvider>().GetConfiguration();

		// Folders are first created from a default Configuration, before the loaded one is used.
		// The call runs again with the loaded configuration after drift capture.
		FolderStructure.CreateRequiredFolders(new Configuration(), true);

		// In MaaS mode the NLog contexts and the log retention tuning are left untouched.
		if (!MigrationModeResolver.IsMaasMigrationMode)
		{
			// A per-type suffix keeps the context names of parallel sub-runs for one user apart.
			// For example, "alice" with GoogleStorage becomes "alice_GSOnly". Any other type keeps
			// the plain name.
			string baseName = userName;
			if (batchRequestMessage.ParallelMigrationType == ParallelMigrationType.AzureStorage)
			{
				baseName += "_AzureOnly";
			}
			else if (batchRequestMessage.ParallelMigrationType == ParallelMigrationType.GoogleStorage)
			{
				baseName += "_GSOnly";
			}
			else if (batchRequestMessage.ParallelMigrationType == ParallelMigrationType.MainFolder)
			{
				baseName += "_Main";
			}

			NLogContext.SetUserNameGlobalContext(userName);
			NLogContext.SetExportUserNameMappedDiagnosticsLogicalContext(baseName);
			NLogContext.SetConfigurationNameMappedDiagnosticsLogicalContext(configuration?.ConfigurationName);
			Log.Trace("NLog User Name context set: {0}", userName);

			ApplyMigrationModeLogRetention(configuration);
		}

		// Drift is captured only for migrate runs that are not deprovisioning. It is taken before
		// ConfigDeprovisioning and the parallel overrides change anything, so the delta reflects
		// the settings as loaded.
		bool captureConfigDrift = configuration.IsMigrate && configuration.IsDeprovisioningMode == false;
		IReadOnlyList<ConfigurationChange> configChanges = captureConfigDrift ? CaptureConfigChanges() : null;

		FolderStructure.CreateRequiredFolders(configuration, true);

		// If the user is not found, the constructor fails with a plain Exception and no banner is
		// logged.
		user = configuration?.LocateProcessingUser(userName);
		if (user == null)
		{
			throw new Exception("Could not find user " + userName + " in the configuration");
		}

		// ConfigDeprovisioning reads the user's Process flags as loaded, before the parallel-type
		// switch below changes them.
		if (configuration.IsDeprovisioningMode)
		{
			ConfigDeprovisioning();
		}

		// AzureStorage keeps only link parsing, GoogleStorage keeps only documents, and MainFolder
		// keeps everything except documents and link parsing. Other types leave the flags as
		// configured.
		switch (batchRequestMessage.ParallelMigrationType)
		{
			case ParallelMigrationType.AzureStorage:
				user.ProcessCalendar = false;
				user.ProcessContacts = false;
				user.ProcessMail = false;
				user.ProcessChannels = false;
				user.ProcessTasks = false;
				user.ProcessGoogleChat = false;
				user.ProcessNotes = false;
				user.ProcessSites = false;
				user.ProcessDocuments = false;
				user.ProcessLinksParser = true;
				break;
			case ParallelMigrationType.GoogleStorage:
				user.ProcessCalendar = false;
				user.ProcessContacts = false;
				user.ProcessMail = false;
				user.ProcessChannels = false;
				user.ProcessTasks = false;
				user.ProcessGoogleChat = false;
				user.ProcessNotes = false;
				user.ProcessSites = false;
				user.ProcessLinksParser = false;
				user.ProcessDocuments = true;
				break;

			case ParallelMigrationType.MainFolder:
				user.ProcessDocuments = false;
				user.ProcessLinksParser = false;
				break;
		}
		Log.Info("");
		Log.Info("------------------------------Controller Version------------------------------");
		Log.Info("CloudMigrator version {0}: {1} ({2})", VersionHelper.GetCloudMigratorVersionName(), VersionHelper.GetAppVersionString(), "n/a");
		Log.Info("Current Date: " + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff") + " UTC");
		Log.Info("OS Version: " + Environment.OSVersion);
		Log.Info("Export Platform: " + configuration?.MigrationPlatform);
		Log.Info("Export Domain:   " + configuration?.ExportDomain);

		Log.Info("Import Platform: " + configuration?.MigrationPlatformImport);
		Log.Info("Import Domain:   " + configuration?.ImportDomain);

		Log.Info("Export User:     " + user?.ExportName);
		Log.Info("Import User:     " + user?.ImportName);

		Log.Info("Migration Type:  " + configuration.MigrationType);
		Log.Info("Trace Level:     " + configuration.TraceLevel);
		Log.Info("Parallel Migration Type:     " + batchRequestMessage.ParallelMigrationType);
		Log.Info("Google Thread Count:     " + configuration.GoogleExportThreadCount);
		Log.Info("Backup Thread Count:     " + configuration.BackupExportThreadCount);
		Log.Trace("Throttling Notification Feature Enabled: {0}", throttlingNotificationsEnabled);

		// The delta captured earlier is written inside the version banner.
		if (captureConfigDrift)
		{
			LogConfigChanges(configChanges);
		}

		Log.Info("------------------------------Controller Version------------------------------");

		// This pre-run stamp also registers the import user id on the manager.
		if (throttlingNotificationsEnabled)
		{
			UpdateThrottlingNotification(markInitialising: true);
		}
	}

	/// <summary>
	///     Snapshots the resolved configuration values that differ from their defaults, for audit logging only.
	/// </summary>
	/// <returns>The changed-settings delta, or <c>null</c> when Info-level logging is disabled or the capture fails.</returns>
	/// <remarks>
	///     This never throws: a failure is logged as a warning and swallowed so a capture problem can never abort a
	///     migration. The result is collected eagerly and emitted after the version banner.
	/// </remarks>
	private IReadOnlyList<ConfigurationChange> CaptureConfigChanges()
	{
		// Skips the capture work when Info output would be discarded anyway.
		if (!Log.IsInfoEnabled)
		{
			return null;
		}

		try
		{
			return ConfigurationChangeCapture.GetChangedSettings(configuration);
		}
		catch (Exception ex)
		{
			Log.Warn(ex, "Could not capture changed configuration settings (audit logging only)");
			return null;
		}
	}

	/// <summary>
	///     Writes the pre-captured changed-settings delta to the log stream under a single header.
	/// </summary>
	/// <param name="changes">Changed settings to log; <c>null</c> or empty is a no-op.</param>
	private static void LogConfigChanges(IReadOnlyList<ConfigurationChange> changes)
	{
		if (changes == null || changes.Count == 0)
		{
			return;
		}

		Log.Info("Configuration settings differing from defaults: {0}", changes.Count);
		foreach (ConfigurationChange change in changes)
		{
			// A category prefix is added only when one is present. For example, category "Mail"
			// and name "Threads" give "Mail.Threads", while an empty category gives "Threads".
			string label = string.IsNullOrEmpty(change.Category)
				? change.DisplayName
				: change.Category + "." + change.DisplayName;

			Log.Info("  {0} = {1} (default: {2})", label, change.CurrentValue, change.DefaultValue);
		}
	}
	/// <summary>
	///     Refreshes the throttling notification entries for this user.
	/// </summary>
	public void RefreshThrottlingNotifications()
	{
		UpdateThrottlingNotification(markInitialising: false);
	}

	/// <summary>
	///     Stamps the initialising import and export entries on the throttling manager.
	/// </summary>
	/// <param name="markInitialising">
	///     <c>true</c> only for the pre-run entry, which also sets the import user id on the manager.
	/// </param>
	private void UpdateThrottlingNotification(bool markInitialising)
	{
		// If the manager does not resolve, the update does nothing.
		IThrottlingNotificationManager throttlingNotificationManager = DIProvider.Resolve<IThrottlingNotificationManager>();

		if (throttlingNotificationManager != null)
		{
			Log.Trace("Updating Throttling Notification File: {0}", user?.ImportName);

			if (markInitialising)
			{
				throttlingNotificationManager.SetUserId(user?.ImportName);
			}

			// Import and export are both reset to Initialising, and each call reads its own
			// UtcNow.
			throttlingNotificationManager.UpdateThrottlingNotication(configuration, DateTime.UtcNow, APIThroughputState.Initialising, APIThroughputStateType.Import, string.Empty);
			throttlingNotificationManager.UpdateThrottlingNotication(configuration, DateTime.UtcNow, APIThroughputState.Initialising, APIThroughputStateType.Export, string.Empty);
		}
	}

	/// <summary>
	///     Selects the exporter for the configured source platform and runs the export for this user.
	/// </summary>
	/// <param name="parallelMigrationType">Sub-migration strategy (Azure, GoogleStorage, MainFolder or full).</param>
	/// <returns>The exporter's result, or <see cref="ResultStatus.Terminate" /> if stop was requested before start.</returns>
	/// <exception cref="InvalidOperationException">
	///     The export platform is Dummy while the dummy-platform feature is disabled.
	/// </exception>
	/// <exception cref="ArgumentException">The export platform has no registered exporter.</exception>
	public ResultStatus RunExport(ParallelMigrationType parallelMigrationType)
	{
		// The stop check comes before any exporter is built. The throttling entries are still
		// reset to Initialising.
		if (Controller.Stop)
		{
			UpdateThrottlingNotification(markInitialising: false);
			return ResultStatus.Terminate;
		}

		DateTime uploadStartTime = DateTime.UtcNow;

		Log.Info("Using userExporter for " + this.configuration.MigrationPlatform + " for user: " + this.user?.ImportName);
		IUserExporter userExporter;
		MigrationPlatformExport platform = this.configuration.MigrationPlatform;
		// Google and PST are matched before the Exchange WS helper is consulted, and the first
		// match wins.
		if (platform == MigrationPlatformExport.Google)
		{
			userExporter = new GoogleUserExporter(this.configuration);
		}
		else if (platform == MigrationPlatformExport.PST)
		{
			userExporter = new PstUserExporter(this.configuration);
		}
		else if (PlatformVersionHelper.IsExchangeWSExportPlatform(platform))
		{
			// Only Office365 in coop mode uses the coop exporter. Every other Exchange WS platform
			// uses ExchangeWsUserExporter.
			userExporter = this.configuration.IsCoop && platform == MigrationPlatformExport.Office365
				? new CoopMicrosoftUserExporter(this.configuration)
				: new ExchangeWsUserExporter(this.configuration);
		}
		else
		{
			switch (platform)
			{
				case MigrationPlatformExport.DiskImport:
					userExporter = new FileSystemUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.ImapImport:
					userExporter = new ImapUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.ZimbraImport:
					userExporter = new ZimbraUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.BoxImport:
					userExporter = new BoxUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.DropboxImport:
					userExporter = new DropboxUserExporter(this.configuration, DIProvider.Resolve<MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces.IRepositoryFactory>());
					break;

				case MigrationPlatformExport.LegacyFileArchiveExport:
					userExporter = new FileArchiveUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.DummyArchiveExport:
					// Throws before any exporter exists or metrics start, so nothing needs
					// disposing.
					if (!this.dummyPlatformEnabled)
					{
						throw new InvalidOperationException("Dummy platform is disabled. Enable it via CLI option -FeatureDummyPlatformEnabled=true or set the default in MachineDefaults.cs");
					}
					userExporter = new MelveVia.Migrate.Migration.DummyPlatform.DummyArchiveUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.OneDriveExport:
				case MigrationPlatformExport.SharePointExport:
				case MigrationPlatformExport.SharePointOnline:
					userExporter = new SharePointOnPremiseUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.GoogleVaultExport:
					userExporter = new GoogleVaultUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.AzureStorageExport:
					userExporter = new AzureStorageUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.GoogleCloudStorageExport:
					userExporter = new GCSUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.AmazonStorageExport:
					userExporter = new AmazonStorageUserExporter(this.configuration);
					break;

				case MigrationPlatformExport.AmazonStorageBackupExport:
					userExporter = new BackupAmazonStorageUserExporter(this.configuration, DIProvider.Resolve<MelveVia.Migrate.Migration.Backup.Interfaces.IBackupDependencyFactory>());
					break;

				case MigrationPlatformExport.GoogleStorageBackupExport:
					userExporter = new BackupGoogleCloudStorageUserExporter(this.configuration, DIProvider.Resolve<MelveVia.Migrate.Migration.Backup.Interfaces.IBackupDependencyFactory>());
					break;

				case MigrationPlatformExport.GoogleTakeoutExport:
					userExporter = new GoogleTakeoutUserExporter(this.configuration);
					break;

				default:
					// Thrown outside the try blocks, so no cleanup runs for an unsupported
					// platform.
					throw new ArgumentException("Unsupported Migration Platform");
			}
		}

		// This duration covers only exporter selection and construction.
		Log.Info("Using import monitor for " + this.configuration.MigrationPlatform + " for user: " + this.user?.ImportName + ", took " + DateTimeUtility.ToStringWithoutFractionalDigits(DateTime.UtcNow - uploadStartTime));

		try
		{
			// Start failures are logged inside the method, so the export still proceeds without
			// metrics.
			StartMetricsLogging();

			MetricsCollector metricsCollector = null;
			if (configuration.EnableCpuUsageMetrics)
			{
				metricsCollector = new MetricsCollector(DIProvider.Resolve<IDbAccessCreator>(), configuration, user.ImportName, parallelMigrationType);
				// Runs without being awaited and is ended by the Dispose in the inner finally.
				ThreadsExtension.NoWaiting(metricsCollector.StartAsync());
			}

			try
			{
				return userExporter.Process(user);
			}
			finally
			{
				// Metrics stop before the exporter is disposed in the outer finally, whether or
				// not Process throws.
				metricsCollector?.Dispose();
				StopMetricsLogging();
			}
		}
		finally
		{
			(userExporter as IDisposable)?.Dispose();
		}
	}

	/// <summary>
	///     Starts periodic in-process metrics logging (RAM and optionally Redis key count).
	/// </summary>
	private void StartMetricsLogging()
	{
		try
		{
			IMetricsLogger metricsLogger = DIProvider.Resolve<IMetricsLogger>();
			if (metricsLogger == null)
			{
				Log.Warn("IMetricsLogger not registered - skipping periodic metrics logging");
				return;
			}

			IPeriodicMetricsScheduler metricsScheduler = DIProvider.Resolve<IPeriodicMetricsScheduler>();
			if (metricsScheduler == null)
			{
				Log.Warn("IPeriodicMetricsScheduler not registered - skipping periodic metrics logging");
				return;
			}

			// Each loop gets its own token source, so StopMetricsLogging can cancel both.
			ramMetricsCancellation = new CancellationTokenSource();
			TimeSpan ramInterval = TimeSpan.FromSeconds(ramMetricsLoggingIntervalSeconds);
			metricsScheduler.Start(() =>
			{
				metricsLogger.LogProcessRamUsage();
				return Task.CompletedTask;
			}, ramInterval, ramMetricsCancellation.Token);

			// Redis key counting runs only for non-MaaS multi-server runs. Otherwise
			// redisMetricsCancellation stays null.
			if (!MigrationModeResolver.IsMaasMigrationMode && configuration.MultiServerMigration)
			{
				// Poll the shared Redis key count for this import user from the worker process.
				ConnectionMultiplexer redis = RedisConnectionHelper.GetCachedConnection(configuration, "MelveVia.MigrationWorker");
				// The key is computed once and reused on every tick.
				byte[] redisHistoryKey = MigrationHistoryHelper.GetKey(configuration, user.ImportName);
				redisMetricsCancellation = new CancellationTokenSource();
				TimeSpan redisInterval = TimeSpan.FromSeconds(redisMetricsLoggingIntervalSeconds);
				metricsScheduler.Start(() =>
				{
					metricsLogger.LogRedisKeyCount(redis, RedisDatabase.Migration, redisHistoryKey);
					return Task.CompletedTask;
				}, redisInterval, redisMetricsCancellation.Token);
			}
		}
		catch (Exception ex)
		{
			// Any failure, including a Redis connection error, is only logged. A RAM loop that
			// already started keeps running until StopMetricsLogging.
			Log.Warn(ex, "Failed to start periodic metrics logging");
		}
	}

	/// <summary>
	///     Stops the periodic metrics logging started by <see cref="StartMetricsLogging" />.
	/// </summary>
	private void StopMetricsLogging()
	{
		// The null checks cover runs where StartMetricsLogging returned early or failed.
		if (ramMetricsCancellation != null)
		{
			ramMetricsCancellation.Cancel();
			ramMetricsCancellation.Dispose();
		}

		if (redisMetricsCancellation != null)
		{
			redisMetricsCancellation.Cancel();
			redisMetricsCancellation.Dispose();
		}
	}


	/// <summary>
	///     Applies deprovisioning overrides to the configuration before export: clears
	///     Google/Exchange metadata flags and falls back the mail/documents selectors to the
	///     deprovisioning folder names or API query filters.
	/// </summary>
	private void ConfigDeprovisioning()
	{
		Log.Debug("Deprovisioning - Overriding configuration");
		// These mailbox settings are switched off for every deprovisioning run, regardless of
		// platform.
		configuration.GoogleDelegates = false;
		configuration.GoogleSignatures = false;
		configuration.GoogleForwarding = false;
		configuration.GooglePopSettings = false;
		configuration.GoogleImapSettings = false;
		configuration.GoogleNicknames = false;
		configuration.GoogleOutOfOffice = false;
		configuration.ExchangeWsDelegates = false;
		configuration.ExchangeWsSignatures = false;
		configuration.ExchangeWsOutOfOffice = false;

		if (user.ProcessMail)
		{
			// For a Microsoft import, mail is redirected into an archive folder. Every other
			// import platform gets a Gmail API filter instead. A blank or whitespace value leaves
			// the existing setting.
			if (configuration.MigrationPlatformImport == MigrationPlatformImport.Microsoft)
			{
				if (!string.IsNullOrWhiteSpace(configuration.Deprovisioning.OfficeMailFolderName))
				{
					configuration.ArchiveFolderStructure = true;
					configuration.ArchiveFolderStructureName = configuration.Deprovisioning.OfficeMailFolderName;
				}
			}
			else
			{
				if (!string.IsNullOrWhiteSpace(configuration.Deprovisioning.GoogleEmailApiQuery))
				{
                    configuration.GoogleExportGmailApiFilter = configuration.Deprovisioning.GoogleEmailApiQuery;
                    Log.Debug("Deprovisioning - Setting GoogleExportGmailApiFilter to {0}", configuration.Deprovisioning.GoogleEmailApiQuery);
                }
            }
		}

		if (user.ProcessContacts && configuration.MigrationPlatformImport == MigrationPlatformImport.Google)
		{
			configuration.UseMyContacts = false;
		}

		if (user.ProcessDocuments)
		{
			// Here only null or empty names are ignored, so a whitespace-only folder name is still
			// applied.
			if (configuration.MigrationPlatformImport == MigrationPlatformImport.Microsoft)
			{
				if (!string.IsNullOrEmpty(configuration.Deprovisioning.OfficeDriveFolderName))
				{
					configuration.SharePointTopLevelFolder = configuration.Deprovisioning.OfficeDriveFolderName;
				}
			}
			else
			{
				if (!string.IsNullOrEmpty(configuration.Deprovisioning.GoogleDocumentsFolderName))
				{
					configuration.SharePointTopLevelFolder = configuration.Deprovisioning.GoogleDocumentsFolderName;
				}
			}
		}
	}

	/// <summary>
	///     Tunes NLog file retention for non-MaaS runs with centralised logging: the 'user' file target
	///     rolls over at 500 MB (ArchiveAboveSize = 524288000) and MaxArchiveFiles = 0 keeps every rolled file.
	///     MaaS keeps its stock NLog size/keep limits.
	/// </summary>
	private static void ApplyMigrationModeLogRetention(Configuration configuration)
	{
		try
		{
			// The caller invokes this only outside MaaS mode, and it does nothing without
			// centralised logging.
			if (!configuration.CentralisedLogging)
			{
				return;
			}

			Logger logger = LogManager.GetCurrentClassLogger();
			if (logger == null)
			{
				return;
			}

			LoggingConfiguration nlogConfig = LogManager.Configuration;
			if (nlogConfig == null)
			{
				logger.Info("MigrationMode Centralised Logging - LogManager.Configuration is null; skipping log retention tuning");
				return;
			}

			FileTarget runFileTarget = nlogConfig.FindTargetByName<FileTarget>("user");
			if (runFileTarget == null)
			{
				logger.Info("MigrationMode Centralised Logging - NLog 'user' file target not found; skipping log retention tuning");
				return;
			}

			// Roll the run file over at 500 MB and keep every rolled file (MaxArchiveFiles = 0).
			runFileTarget.ArchiveAboveSize = 524288000;
			runFileTarget.MaxArchiveFiles = 0;

			// Reassigning the configuration and reconfiguring loggers makes existing loggers pick
			// up the changed target.
			LogManager.Configuration = nlogConfig;
			LogManager.ReconfigExistingLoggers();

			logger.Info("MigrationMode Centralised Logging - NLog log retention tuned for migration runs (no size-based rollover; daily midnight rollover; all rolled files retained)");
		}
		catch (Exception ex)
		{
			// Errors are logged and swallowed, so retention tuning never stops the constructor.
			Log.Error(ex, "MigrationMode Centralised Logging - failed to tune NLog log retention");
		}
	}
}
