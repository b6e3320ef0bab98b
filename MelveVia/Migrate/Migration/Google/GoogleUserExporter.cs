/*
 * Exports one Google Workspace account's data for migration, choosing which kinds of data to read
 * from the user's export and import object types and the configured import platform. Process
 * resolves the export address into UserEmail and builds the Gmail settings, admin and People
 * services before the base class takes over. ProcessAccount and ProcessAccountFailedItems then
 * call ProcessAccountSettings, which repeats that setup, runs the conflict checks and adds the
 * domains found in the cached source user list to DomainReplacer.SourceDomains. Each data kind
 * goes to its own exporter or reader, built from the shared configuration, user, statistics,
 * monitor and failed-item manager, mostly created and disposed per call.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.PeopleApi;

using NLog;

using System.Net;
using MelveVia.Migrate.Migration.Google.Export.Spaces;

namespace MelveVia.Migrate.Migration.Google;

public class GoogleUserExporter : GMailMigratorBase
{
	/// <summary>
	/// Created on first use by ProcessSpaces or ProcessDirectMessageSpaces and then reused, so a
	/// later call keeps the statistics object passed to the first one.
	/// </summary>
	private GoogleSpacesExporter _spacesExporter;
	/// <summary>
	/// Sets the inherited _logger once, before this type is first used, to a logger named for this
	/// exporter.
	/// </summary>
	static GoogleUserExporter()
	{
		_logger = LogManager.GetLogger("GoogleUserExporter");
	}

	public GoogleUserExporter(Configuration configuration) : base(configuration)
	{
	}

	/// <summary>
	/// UserEmail must be resolved before SetupServices, because the People service is created for
	/// that address; both are set before the base processing runs.
	/// </summary>
	public override ResultStatus Process(UserConfiguration user)
	{
		UserEmail = GoogleAddressUtil.GetEmail(user, _configuration, Core.Enums.Direction.Export);
		SetupServices();
		return base.Process(user);
	}

	/// <summary>
	/// Retries previously failed items only: mail when the object types allow it, then documents or
	/// link parsing when the import goes to Google Workspace, Google Drive or cloud storage. The
	/// same-domain shared-drive check comes after mail, so failed mail is retried before that
	/// exception stops the document step.
	/// </summary>
	protected override void ProcessAccountFailedItems(IUserStatistics statistics)
	{
		ProcessAccountSettings(statistics);

		if (_user.ProcessMail && IsUserMailFailedItemsSupported())
		{
			_logger.Info("Processing failed items mail");
			ProcessFailedItemsMail(statistics);
		}

		if (ShouldTransferSharedDriveToUser())
		{
			throw new GoogleExporterException("Shared Drives cannot be migrated to a user within the same domain");
		}

		if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace ||
			_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive ||
			_configuration.IsCloudStorageImport())
		{
			if (_user.CanMigrateDocuments() || _user.CanParseLinks())
			{
				_logger.Info("Processing failed item documents, UserId: {UserId}, UserExportName: {UserExportName}",
							 _user.ImportName, statistics.UserExportName);

				ProcessFailedItemDocuments(statistics);
			}
		}
	}

	/// <summary>
	/// When both flags are set this runs two separate retries, first with a full document reader
	/// and then with a links-only parser, each disposed at the end of its own block.
	/// </summary>
	private void ProcessFailedItemDocuments(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Processing documents", MigrationState.Normal);
		if (_user.CanMigrateDocuments())
		{
			using var process = this.GetGoogleDocumentsImporter(statistics, false);

			process.RetryFailedFiles();
		}
		if (_user.CanParseLinks())
		{
			using var process = this.GetGoogleDocumentsImporter(statistics, true);
			process.RetryFailedFiles();
		}
	}

	/// <summary>
	/// parseLinksOnly picks DriveLinksParser, which is returned through the GoogleDriveReader type.
	/// The user's email is looked up through the admin service only for user exports; other export
	/// types, such as shared drives, pass null.
	/// </summary>
	private GoogleDriveReader GetGoogleDocumentsImporter(IUserStatistics statistics, bool parseLinksOnly)
	{
		var driveAclReader = new GoogleDriveAclReader(_configuration, isExport: true);

		var useEmail = _user.ExportObjectType == UserType.User
			? adminService.GetUserEmail(_user.ExportName)
			: null;
		return !parseLinksOnly
			? new GoogleDriveReader(_configuration, _user, adminService, driveAclReader, useEmail,
				statistics,
				_monitor, true, this.GetFailedItemManager())
			: new DriveLinksParser(_configuration, _user, adminService, driveAclReader, useEmail,
				statistics,
				_monitor, true, this.GetFailedItemManager());
	}

	private void ProcessFailedItemsMail(IUserStatistics statistics)
	{
		using var process = new GmailExporter(_configuration, _user, statistics, _monitor, this.GetFailedItemManager());

		process.ProcessFailedEmails();
	}

	/// <summary>
	/// Fills DomainReplacer.SourceDomains from the cached domain user list, then fails a user
	/// export whose resolved UserEmail is not a key of that list.
	/// </summary>
	protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
	{
		statistics.UpdateStatus("Waiting for domain user list...", MigrationState.Normal);
		adminService.LoadCachedUsers(_user.ImportName, out var usersbyExportName,
			out var usersByInternalId, OnUsersObtained, true);

		// Keys are mapped through GetEmailDomainPart and empty results are dropped; the set
		// compares case-insensitively, so values that differ only in letter case become one entry.
		var domains = new HashSet<string>(
			usersbyExportName
				.Keys
				.Select(StringUtil.GetEmailDomainPart)
				.Distinct()
				.Where(s => !string.IsNullOrEmpty(s)),
			StringComparer.OrdinalIgnoreCase);

		DomainReplacer.SourceDomains.UnionWith(domains);

		if (user.ExportObjectType == UserType.User && !usersbyExportName.ContainsKey(UserEmail))
		{
			throw new GoogleExporterException(
				"User does not exist or primary email not specified");
		}
	}

	/// <summary>
	/// Replaces all three services on every call, so they are rebuilt for the current UserEmail;
	/// the true and isExport arguments select the export side of each service.
	/// </summary>
	private void SetupServices()
	{
		gmailSettingsService = new GMailSettingsService(_configuration, true);
		adminService = GoogleAdminServiceFactory.GetAdminService(_configuration,
			_configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);

		peopleService = new GooglePeopleServiceWrapper(_configuration, UserEmail, isExport: true);
		// hack to increase concurrent webrequests 
		ServicePointManager.MaxServicePoints = 100;
	}

	/// <summary>
	/// Builds the services against the configured test account and export domain, without setting
	/// _user.
	/// </summary>
	public void InitTests()
	{
		TestDomain = _configuration.GoogleExportDomain;
		UserEmail = _configuration.GoogleExportTestName;
		SetupServices();
	}

	/// <summary>
	/// Progress callback for LoadCachedUsers. The pair obtainedUsers == -1 and totalGroupsCount ==
	/// -1 marks the group-listing phase, where totalUsersCount carries the count: (-1, 40, -1)
	/// shows "Listing domain groups (40 obtained)...", while (250, 1000, 12) shows "Listing domain
	/// users (250 obtained)...".
	/// </summary>
	private void OnUsersObtained(string taskName, long obtainedUsers, long totalUsersCount, long totalGroupsCount)
	{
		var statistics = _statisticsManager.GetUserStatistics(_configuration, taskName);

		if (obtainedUsers == -1 && totalGroupsCount == -1)
		{

			statistics.UpdateStatus($"Listing domain groups ({totalUsersCount} obtained)...",
									MigrationState.Normal);
		}
		else
		{
			statistics.UpdateStatus($"Listing domain users ({obtainedUsers} obtained)...",
				MigrationState.Normal);
		}
	}

	/// <summary>
	/// Exports each enabled data kind in a fixed order: account settings, user items, mail, chat,
	/// then sites or contacts, calendar, tasks, spaces, direct messages, documents and links.
	/// Google Group targets on Workspace, Vault imports and site migrations return early, so
	/// nothing after their return runs for them.
	/// </summary>
	protected override void ProcessAccount(IUserStatistics statistics)
	{
		// The internal-id map loaded here decides below whether calendar and tasks are skipped.
		adminService.LoadCachedUsers(_user.ImportName, out var usersbyExportName, out var usersByInternalId,
			OnUsersObtained, true);

		ProcessAccountSettings(statistics);

		// User items are exported only for user targets whose source is not a shared drive and
		// whose import is neither cloud storage nor Vault; for Exchange imports the user's
		// Exchange item check must also pass.
		if (!_configuration.IsCloudStorageImport() &&
			_configuration.MigrationPlatformImport != MigrationPlatformImport.Vault &&
			_user.ObjectType == UserType.User && _user.ExportObjectType != UserType.SharedDrive)
		{
			if (_configuration.IsExchangeWsImport() && !_user.IsExchangeItemChecked(_configuration, false))
			{
				_logger.Debug("{UserExportName} Is Exchange Item Checked is false, skipping", _user.ExportName);
			}
			else
			{
				ProcessUserItems(statistics);
			}
		}

		if (_user.ProcessMail && IsUserMailFailedItemsSupported())
		{
			_logger.Info("Processing mail");
			ProcessMail(statistics);
		}

		// Chat runs when either the per-user flag or the global configuration flag is set, but
		// only for the object-type combinations that also allow mail.
		if ((_user.ProcessGoogleChat || _configuration.GoogleExportMigrateChats) &&
			IsUserMailFailedItemsSupported())
		{
			_logger.Info("Processing chat");
			ProcessChat(statistics);
		}

		if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace && _user.ObjectType == UserType.GoogleGroup)
		{
			_logger.Info("Migrating to Public Folder, processing mail only");
			return;
		}

		if (_configuration.MigrationPlatformImport == MigrationPlatformImport.Vault)
		{
			_logger.Info("Migrating to Google Vault, processing mail only");
			return;
		}

		if (IsSiteMigration())
		{
			ProcessSites(statistics);
			return;
		}

		if (ShouldProcessContacts())
		{
			_logger.Info("Processing contacts");
			ProcessContacts(statistics);
			if (_monitor != null)
			{
				_monitor.ProcessContacts(statistics, false);
			}
		}

		if (ShouldProcessCalendar())
		{
			// A user whose export name is a key of the internal-id map is logged as suspended, and
			// its calendar is skipped without throwing.
			if (!usersByInternalId.ContainsKey(_user.ExportName))
			{
				_logger.Info("Processing calendar");
				ProcessCalendar(statistics);
				if (_monitor != null)
				{
					_monitor.ProcessCalendar(statistics);
				}
			}
			else
			{
				_logger.Error("Unable to process calendar for {user}, user is suspended", _user.ExportName);
			}
		}

		if (ShouldProcessTasks())
		{
			if (!usersByInternalId.ContainsKey(_user.ExportName))
			{
				_logger.Info("Processing tasks");
				ProcessTasks(statistics);
				if (_monitor != null)
				{
					_monitor.ProcessTasks(statistics);
				}
			}
			else
			{
				_logger.Error("Unable to process tasks for {user}, user is suspended", _user.ExportName);
			}
		}

		if (IsSpacesMigration())
		{
			_logger.Info("Processing Spaces migration");
			ProcessSpaces(statistics);
		}

		if (IsDirectMessageSpacesMigration())
		{
			_logger.Info("Processing Direct Message spaces");
			ProcessDirectMessageSpaces(statistics);
		}

		// Contacts, calendar, tasks and spaces have already run by the time this exception is
		// thrown.
		if (ShouldTransferSharedDriveToUser())
		{
			throw new GoogleExporterException("Shared Drives cannot be migrated to a user within the same domain");
		}

		if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace ||
			_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleDrive ||
			_configuration.IsCloudStorageImport())
		{
			if (_user.CanMigrateDocuments())
			{
				_logger.Info("Processing documents");
				ProcessDocuments(statistics);
			}
		}

		// Link parsing does not depend on the document step above: it runs for any Google import
		// with ProcessLinksParser set, even when documents were not migrated.
		if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) && _user.ProcessLinksParser)
		{
			ProcessLinks(statistics);
		}
	}

	/// <summary>
	/// Shared preparation for both the normal and the failed-item paths: re-resolves UserEmail from
	/// _user, rebuilds the services, and throws before any export if the same-account or
	/// conflicting-settings checks fail.
	/// </summary>
	private void ProcessAccountSettings(IUserStatistics statistics)
	{
		UserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Core.Enums.Direction.Export);
		SetupServices();
		CheckGroupPropertiesDuplication();
		CheckSettingsForConflicts();
		_logger.Info("Processing account. Export object type {UserExportObjectType}", _user.ExportObjectType.ToString("G"));
		_logger.Info("Items to process, mail: {ProcessMail}, calendar: {ProcessCalendar}, contacts: {ProcessContacts}",
					 _user.ProcessMail,
					 _user.ProcessCalendar, _user.ProcessContacts);

		statistics.UpdateStatus("Waiting for domain user list...", MigrationState.Normal);
		adminService.LoadCachedUsers(_user.ImportName, out var sourceUsersbyExportName, out _,
			OnUsersObtained, true);

		var domains = new HashSet<string>(
			sourceUsersbyExportName
				.Keys
				.Select(StringUtil.GetEmailDomainPart)
				.Distinct()
				.Where(s => !string.IsNullOrEmpty(s)),
			StringComparer.OrdinalIgnoreCase);

		DomainReplacer.SourceDomains.UnionWith(domains);

		statistics.UpdateStatus("Starting Export", MigrationState.Normal);
	}

	/// <summary>
	/// True when a group or site export goes to a group, shared mailbox or mailbox; ProcessAccount
	/// then hands off to GoogleGroupsExporterHelper and returns.
	/// </summary>
	private bool IsSiteMigration()
	{
		return (_user.ExportObjectType == UserType.Group || _user.ExportObjectType == UserType.Site) &&
			   (_user.ObjectType == UserType.Group ||
				_user.ObjectType == UserType.SharedMailbox ||
				_user.ObjectType == UserType.Mailbox);
	}

	/// <summary>
	/// Domain equality ignores case, so "Example.com" and "example.com" count as the same domain.
	/// </summary>
	private bool ShouldTransferSharedDriveToUser()
	{
		return _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace &&
			   _configuration.ExportDomain.Equals(_configuration.ImportDomain,
												  StringComparison.OrdinalIgnoreCase) &&
			   _user.ExportObjectType == UserType.SharedDrive;
	}

	private bool ShouldProcessTasks()
	{
		var processTasks = _user.ProcessTasks && _user.ObjectType == UserType.User &&
						   _user.ExportObjectType != UserType.SharedDrive;
		return processTasks;
	}

	private bool ShouldProcessCalendar()
	{
		return _user.ProcessCalendar && _user.ExportObjectType != UserType.SharedDrive;
	}

	private bool ShouldProcessContacts()
	{
		var processContacts = _user.ProcessContacts && _user.ObjectType == UserType.User &&
			   _user.ExportObjectType != UserType.SharedDrive;
		return processContacts;
	}

	private bool IsSpacesMigration()
	{
		return _user.ExportObjectType == UserType.Space &&
			_user.ObjectType == UserType.Space &&
			_user.ProcessChannels;
	}

	/// <summary>
	/// Matches only user-to-user exports, while IsSpacesMigration needs Space on both sides, so the
	/// two can never both be true for one user.
	/// </summary>
	private bool IsDirectMessageSpacesMigration()
	{
		return _user.ProcessChannels &&
			_user.ObjectType == UserType.User && 
			_user.ExportObjectType == UserType.User;
	}


	/// <summary>
	/// For Workspace and Vault imports, throws when the import-direction and export-direction
	/// addresses resolve to the same value, ignoring case. The local UserEmail here holds the
	/// import address and hides the property of the same name.
	/// </summary>
	private void CheckGroupPropertiesDuplication()
	{
		if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace ||
			_configuration.MigrationPlatformImport == MigrationPlatformImport.Vault)
		{
			var UserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Core.Enums.Direction.Import);
			var importEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Core.Enums.Direction.Export);
			if (UserEmail.Equals(importEmail, StringComparison.OrdinalIgnoreCase))
			{
				throw new GoogleExporterException(
					"You cannot migrate into the same account within the same domain");
			}
		}

	}

	private void CheckSettingsForConflicts()
	{
		var cond1 = _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleWorkspace &&
					_user.ProcessDocuments && _configuration.GoogleMigrateItemsFromListedUsers &&
					_configuration.GoogleMigrateNonOwnedFolderContents;

		if (cond1)
		{
			throw new GoogleExporterException(
				$"The configuration settings 'Migrate Items Only from Listed Users' and 'Migrate Contents of Non-Owned Folders' cannot be used together.  When used together, this can lead to potential issues with duplicated folders and files in the destination domain.");
		}
	}

	/// <summary>
	/// Gates normal mail, failed-item mail and chat: the source must be a user, and the target must
	/// be a user, group, shared mailbox or mailbox.
	/// </summary>
	private bool IsUserMailFailedItemsSupported()
	{
		return _user.ExportObjectType == UserType.User &&
			(
				_user.ObjectType == UserType.User ||
				_user.ObjectType == UserType.Group ||
				_user.ObjectType == UserType.SharedMailbox ||
				_user.ObjectType == UserType.Mailbox
			);
	}

	#region ProcessAccount

	private void ProcessUserItems(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Processing user account settings", MigrationState.Normal);
		var process = new GMailUserItemExporter(_configuration, _user, gmailSettingsService,
			adminService);
		process.ExportUserItems(statistics);
		if (_monitor != null)
		{
			_monitor.ProcessUserItems(statistics);
		}
	}

	private void ProcessMail(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Processing mail", MigrationState.Normal);
		try
		{
			using var process = new GmailExporter(_configuration, _user, statistics, _monitor,
				this.GetFailedItemManager());
			process.ProcessEmails(MailProcessingMode.Mail);
		}
		catch (Exception e)
		{
			// Errors are logged only while the controller is not stopping, and are rethrown either
			// way so the caller sees the failure.
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting mail account.");
			}

			throw;
		}
	}

	private void ProcessChat(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Processing chats", MigrationState.Normal);
		try
		{
			_logger.Debug("Processing chat using Gmail API");
			using var process = new GmailExporter(_configuration, _user, statistics, _monitor,
				this.GetFailedItemManager());
			process.ProcessEmails(MailProcessingMode.Chat);
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting chat from mail account.");
			}

			throw;
		}
	}

	private void ProcessContacts(IUserStatistics statistics)
	{
		try
		{
			var exporter = new ContactsExporter(_configuration, _user, peopleService);

			statistics.UpdateStatus("Processing groups", MigrationState.Normal);
			exporter.ExportContactGroups(statistics);

			statistics.UpdateStatus("Processing contacts", MigrationState.Normal);
			exporter.ExportContacts(statistics);
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting contacts, will be skipped.");
			}

			throw;
		}
	}

	private void ProcessTasks(IUserStatistics statistics)
	{
		try
		{
			HybridSet<string> itemLocator = new(true);
			statistics.UpdateStatus("Processing tasks", MigrationState.Normal);
			// The task exporter is built on a calendar exporter that gets a fresh item locator for
			// this call.
			IGoogleCalendarExporter coreExporter = new GoogleCalendarExporter(_configuration, _user, ref itemLocator);
			var process = new GoogleTaskExporter(_configuration, _user, coreExporter, true);
			process.ExportTasks(statistics);
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting tasks, will be skipped.");
			}

			throw;
		}
	}

	private void ProcessCalendar(IUserStatistics statistics)
	{
		// The locator is created per call and cleared in finally, so its contents do not carry
		// over to a later calendar run, even after an error.
		HybridSet<string> itemLocator = new(true);

		statistics.UpdateStatus("Processing calendar", MigrationState.Normal);
		try
		{
			_logger.Debug("Creating IGoogleCalendarExporter");

			IGoogleCalendarExporter process = new GoogleCalendarExporter(_configuration, _user, ref itemLocator);

			// Only user and resource exports are handled; any other export type does nothing here.
			if (_user.ExportObjectType == UserType.User) process.ProcessCalendars(statistics);
			else if (_user.ExportObjectType == UserType.Resource)
				process.ProcessResourceCalendar(statistics);

		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting calendar, will be skipped.");
			}

			throw;
		}
		finally
		{
			itemLocator.Clear();
		}
	}

	private void ProcessDocuments(IUserStatistics statistics)
	{
		try
		{
			statistics.UpdateStatus("Processing documents", MigrationState.Normal);
			if (string.IsNullOrWhiteSpace(_user.DocumentsPath))
			{
				ProcessGoogleDocuments(statistics);
			}
			else
			{
				// Several ';'-separated paths are exported one at a time by overwriting
				// _user.DocumentsPath: "A;B;" yields "A" then "B", the empty entry is dropped, and
				// afterwards DocumentsPath holds "B".
				var paths = _user.DocumentsPath.Split(';', StringSplitOptions.RemoveEmptyEntries);
				foreach (var path in paths)
				{
					_user.DocumentsPath = path;
					ProcessGoogleDocuments(statistics);
				}
			}
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting documents, will be skipped.");
			}

			throw;
		}
	}

	private void ProcessLinks(IUserStatistics statistics)
	{
		// Builds the same link parser as GetGoogleDocumentsImporter, but calls ManageGoogleFiles
		// to parse all files rather than retrying failed ones.
		using var process = new DriveLinksParser(_configuration, _user, adminService,
			new GoogleDriveAclReader(_configuration, true), _user.ExportObjectType == UserType.User
				? adminService.GetUserEmail(_user.ExportName)
				: null, statistics, _monitor, true, this.GetFailedItemManager());
		process.ManageGoogleFiles();
	}

	private void ProcessSpaces(IUserStatistics statistics)
	{
		try
		{
			if (_spacesExporter == null)
				_spacesExporter = new GoogleSpacesExporter(_configuration, _user, _monitor, statistics, true);

			_spacesExporter.ProcessSpace();
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting spaces, will be skipped.");
			}

			throw;
		}
	}

	private void ProcessDirectMessageSpaces(IUserStatistics statistics)
	{
		try
		{
			if (_spacesExporter == null)
				_spacesExporter = new GoogleSpacesExporter(_configuration, _user, _monitor, statistics, true);

			_spacesExporter.ProcessDirectMessageSpaces();
		}
		catch (Exception e)
		{
			if (!MelveVia.Migrate.Migration.Core.Controller.Stop)
			{
				_logger.Error(e, "Unexpected exception when exporting spaces, will be skipped.");
			}

			throw;
		}
	}

	private void ProcessGoogleDocuments(IUserStatistics statistics)
	{
		using var process = this.GetGoogleDocumentsImporter(statistics, false);
		process.ManageGoogleFiles();
	}

	/// <summary>
	/// Group and site exports are handed entirely to a GoogleGroupsExporterHelper built for this
	/// call.
	/// </summary>
	private void ProcessSites(IUserStatistics statistics)
	{
		new GoogleGroupsExporterHelper(_configuration).ProcessGroup(statistics, _user, _monitor);
	}

	#endregion ProcessAccount
}
