/*
 * Builds the per-user backup restore exporters for documents, mail, appointments, calendars,
 * contacts and chat attachments, plus a file service. Long-lived collaborators come in through the
 * constructor and are handed on to each exporter, while each builder checks its own per-call
 * arguments for null first. Each exporter builder creates its own BackupItemsProvider and calls
 * Init on the given storage service before constructing the exporter, so the exporter receives a
 * storage service that is already initialized. The document and chat attachment builders also pass
 * in a processor made by the private helper from the same configuration, statistics and monitor.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI.MaaS;
using MelveVia.Migrate.Migration.Backup.Interfaces;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Storage;
using System;
using System.Net.Http;

namespace MelveVia.Migrate.Migration.Backup.Services
{
    public sealed class BackupDependencyFactory : IBackupDependencyFactory
    {
		private readonly IHttpClientFactory _httpClientFactory;
		private readonly ISecretManager _secretManager;
		private readonly IDbAccessCreator _dbAccessCreator;
		private readonly IFailedItemManager _failedItemManager;
		private readonly ICloudStorageItemExporterFactory _cloudStorageItemExporterFactory;

		/// <summary>
		/// All five collaborators are required; a null argument throws ArgumentNullException here
		/// rather than failing later inside an exporter built from it.
		/// </summary>
		public BackupDependencyFactory(
			IHttpClientFactory httpClientFactory,
			ISecretManager secretManager,
			IDbAccessCreator dbAccessCreator,
			ICloudStorageItemExporterFactory cloudStorageItemExporterFactory,
			IFailedItemManager failedItemManager)
		{
			_httpClientFactory = httpClientFactory ?? throw new ArgumentNullException(nameof(httpClientFactory));
			_secretManager = secretManager ?? throw new ArgumentNullException(nameof(secretManager));
			_dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
			_cloudStorageItemExporterFactory = cloudStorageItemExporterFactory ?? throw new ArgumentNullException(nameof(cloudStorageItemExporterFactory));
			_failedItemManager = failedItemManager ?? throw new ArgumentNullException(nameof(failedItemManager));
		}

		/// <summary>
		/// Validates every argument up front, then wires a fresh provider and a metadata processor
		/// into the document exporter. The same importMonitor and userStatistics go to both the
		/// processor and the exporter.
		/// </summary>
		public IBackupRestoreDocumentExporter BuildBackupRestoreDocumentExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics,
			IImportMonitor importMonitor)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
			ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

			// A new provider is created on every build, so the exporters from this factory never
			// share a provider instance. Every exporter builder passes the same constant as the
			// third argument.
			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			// Init runs on every build call, so building two exporters over the same
			// storageService calls Init twice.
			storageService.Init();

			var jsonMetadataProcessor = BuildRestoreDocumentJsonMetadataProcessor(configuration, userStatistics, importMonitor);
			return new BackupRestoreDocumentExporter(
				configuration,
				userConfiguration,
				userStatistics,
				storageService,
				importMonitor,
				apiProvider,
				jsonMetadataProcessor,
				_failedItemManager);
		}

		/// <summary>
		/// Checks the same arguments as the document builder but wires no metadata processor; the
		/// mail exporter receives the item exporter factory instead.
		/// </summary>
		public IBackupRestoreMailsExporter BuildBackupRestoreMailsExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics,
			IImportMonitor importMonitor)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
			ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			storageService.Init();
			return new BackupRestoreMailsExporter(_cloudStorageItemExporterFactory, configuration, userConfiguration, userStatistics, storageService, importMonitor, apiProvider, _failedItemManager);
		}

		/// <summary>
		/// Creates a new processor on each call. The user id is read from userStatistics rather
		/// than passed separately, and both callers hand that same userStatistics to their
		/// exporter, so the processor and exporter agree on the user.
		/// </summary>
		private IBackupRestoreDocumentProcessor BuildRestoreDocumentJsonMetadataProcessor(
			Configuration configuration,
			IUserStatistics userStatistics,
			IImportMonitor importMonitor)
		{
			return new BackupRestoreDocumentProcessor(
				_dbAccessCreator,
				importMonitor,
				userStatistics,
				configuration,
				userStatistics.UserId);
		}

		/// <summary>
		/// Takes no import monitor, unlike the document, mail, contact and chat attachment
		/// builders. The appointment exporter gets the item exporter factory but not the failed
		/// item manager.
		/// </summary>
		public IBackupRestoreAppointmentExporter BuildBackupRestoreAppointmentsExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			storageService.Init();
			return new BackupRestoreAppointmentExporter(configuration, userConfiguration, userStatistics, storageService, apiProvider, _cloudStorageItemExporterFactory);
		}

		/// <summary>
		/// Also takes no import monitor; the calendar exporter receives the failed item manager but
		/// not the item exporter factory.
		/// </summary>
		public IBackupRestoreCalendarExporter BuildBackupRestoreCalendarsExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			storageService.Init();
			return new BackupRestoreCalendarExporter(configuration, userConfiguration, userStatistics, storageService, apiProvider, _failedItemManager);
		}

		/// <summary>
		/// Wired like the mail exporter, with the item exporter factory, monitor, provider and
		/// failed item manager.
		/// </summary>
		public IBackupRestoreContactExporter BuildBackupRestoreContactsExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics,
			IImportMonitor importMonitor)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
			ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			storageService.Init();
			return new BackupRestoreContactsExporter(_cloudStorageItemExporterFactory, configuration, userConfiguration, userStatistics, storageService, importMonitor, apiProvider, _failedItemManager);
		}

		/// <summary>
		/// Wired like the document exporter, including a metadata processor of its own, so chat
		/// attachments pass through the same processor type as documents.
		/// </summary>
		public IBackupRestoreChatAttachmentsExporter BuildBackupRestoreChatAttachmentsExporter(
			Configuration configuration,
			UserConfiguration userConfiguration,
			ICloudStorageService storageService,
			IUserStatistics userStatistics,
			IImportMonitor importMonitor)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
			ThrowIf.Argument.IsNull(storageService, nameof(storageService));
			ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
			ThrowIf.Argument.IsNull(importMonitor, nameof(importMonitor));

			var apiProvider = new BackupItemsProvider(_httpClientFactory, _secretManager, 5);
			storageService.Init();
			var documentProcessor = BuildRestoreDocumentJsonMetadataProcessor(configuration, userStatistics, importMonitor);
			return new BackupRestoreChatAttachmentsExporter(configuration, userConfiguration, userStatistics, storageService, importMonitor, apiProvider, documentProcessor, _failedItemManager);
		}

		/// <summary>
		/// Unlike the other builders, this one checks no arguments and does not call Init; a null
		/// argument is caught only by the BackupFileService constructor.
		/// </summary>
		public IBackupFileService BuildBackupFileService(Configuration configuration, ICloudStorageService storageService)
		{
			return new BackupFileService(configuration, storageService);
		}
	}
}
