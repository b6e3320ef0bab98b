/*
 * Holds the Google-side services and the per-kind import steps for one target account. The
 * account-level overrides are empty, so each import step is called directly through the internal
 * methods. The constructor or InitTests must set UserEmail and _importUserEmail before
 * SetupServices, because the mail and People services are created for those addresses. Calendar,
 * tasks, contacts and user settings each build their own importer per call, while the document
 * cache is created once and reused.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.PeopleApi;

using NLog;

using System.Net;

namespace MelveVia.Migrate.Migration.Google;

public class GoogleUserImporter : GMailMigratorBase
{
	/// <summary>
	/// Created lazily by GetOrCreateUserDataCache and kept for the lifetime of this importer.
	/// </summary>
	private GroupImporter _documentImporter;
	/// <summary>
	/// Returned by IsProcessEnabled; starts as true.
	/// </summary>
	private bool _contactsImported = true;
	private string _importUserEmail;

	/// <summary>
	/// With a null user nothing is set up until InitTests or SetupServices is called; otherwise the
	/// import address is resolved first and the resource flag is taken from the object type.
	/// </summary>
	public GoogleUserImporter(Configuration configuration, UserConfiguration user) : base(configuration)
	{

		if (user != null)
		{
			_user = user;
			_importUserEmail = user.ImportName;
			UserEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Core.Enums.Direction.Import);
			this.SetupServices(user.ObjectType.Equals(UserType.Resource));
		}
	}

	private static readonly Logger _logger = LogManager.GetLogger("GMailUserImporter");

	internal bool IsProcessEnabled()
	{
		return _contactsImported;
	}
	/// <summary>
	/// Builds the import-side services against the GMail domain and admin account; the mail service
	/// is given both the resolved UserEmail and the raw import name.
	/// </summary>
	public void SetupServices(bool isResource)
	{
		mailService = new GoogleMailService(_configuration, _configuration.GMailAdminName, UserEmail, _importUserEmail,
			Core.Enums.Direction.Import);
		gmailSettingsService = new GMailSettingsService(_configuration, false);
		adminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain,
			_configuration.GMailAdminName, false);
		peopleService = new GooglePeopleServiceWrapper(_configuration, UserEmail, isExport: false);

		// hack to increase concurrent webrequests 
		ServicePointManager.MaxServicePoints = 100;
	}
	/// <summary>
	/// Creates a minimal user holding only the test account name, so the services are built for
	/// that account.
	/// </summary>
	public void InitTests()
	{
		TestDomain = _configuration.GMailDomain;
		_user = new UserConfiguration(_configuration)
		{
			ImportName = _configuration.GMailTestName
		};
		_importUserEmail = _user.ImportName;
		UserEmail = _configuration.GMailTestName;
		this.SetupServices(false);
	}

	protected override void ProcessAccount(IUserStatistics statistics)
	{
	}

	protected override void ProcessAccountFailedItems(IUserStatistics statistics)
	{
		this.ProcessFailedItemsNotSupported();
	}

	/// <summary>
	/// Updates the user through an admin service built here, instead of the field, when
	/// ChangePasswordFirstLogin is enabled and the target is a user.
	/// </summary>
	internal void ApplyChangePasswordFirstLogin()
	{
		if (_configuration.ChangePasswordFirstLogin && _user.ObjectType == UserType.User)
		{
			var adminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GMailDomain,
				_configuration.GMailAdminName, false);

			adminService.UpdateUser(_user.ImportName, true);
		}
	}
	/// <summary>
	/// Users get CreateCalendars and then ProcessCalendars, in that order; resources get only
	/// ProcessResourceCalendar; other object types import nothing, even with ProcessCalendar set.
	/// </summary>
	internal void ImportCalendar(IUserStatistics statistics)
	{
		if (_user.ProcessCalendar)
		{
			statistics.UpdateStatus("Importing Calendar", MigrationState.Normal);
			_logger.Info("Importing calendar");
			IGoogleCalendarImporter calendarImporter = new GoogleCalendarImporter(_configuration, _user, adminService);

			if (_user.ObjectType == UserType.User)
			{
				calendarImporter.CreateCalendars(statistics);
				statistics.UpdateStatus("Importing Calendar (processing appointments)", MigrationState.Normal);
				calendarImporter.ProcessCalendars(statistics);
			}
			else if (_user.ObjectType == UserType.Resource)
			{
				statistics.UpdateStatus("Importing Calendar (processing appointments)", MigrationState.Normal);
				calendarImporter.ProcessResourceCalendar(statistics);
			}

		}
	}

	internal void ImportTasks(IUserStatistics statistics)
	{
		if (_user.ProcessTasks)
		{
			GoogleTaskImporter googleTasks = new(_configuration, _user);
			statistics.UpdateStatus("Importing Tasks", MigrationState.Normal);
			_logger.Info("Importing tasks");

			googleTasks.ImportTasks(statistics);
		}
	}

	internal void ImportSystemAddressBook(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Importing System Address Book", MigrationState.Normal);
		_logger.Info("Importing System Address Book");

		GoogleContactsImporter systemContactsImporter = new(_configuration, _user, peopleService);
		systemContactsImporter.ImportContacts(statistics, Core.InternalContact.ContactType.Personal, true);
	}
	
	/// <summary>
	/// The system address book path returns right after importing, so personal groups and contacts
	/// are not imported in that call; otherwise groups are imported before contacts.
	/// </summary>
	internal void ImportContacts(IUserStatistics statistics, bool processSystemAddressBook)
	{

		if (processSystemAddressBook)
		{
			ImportSystemAddressBook(statistics);
			return;
		}

		if (_user.ProcessContacts)
		{
			statistics.UpdateStatus("Importing Groups", MigrationState.Normal);
			_logger.Info("Importing groups");
			ContactGroupImporter groupImporter = new ContactGroupImporter(_configuration, _user, peopleService);
			groupImporter.ImportContactGroups(statistics);

			statistics.UpdateStatus("Importing Contacts", MigrationState.Normal);
			_logger.Info("Importing contacts");
			GoogleContactsImporter contactImporter = new GoogleContactsImporter(_configuration, _user, peopleService);
			contactImporter.ImportContacts(statistics, Core.InternalContact.ContactType.Personal, false);
		}
	}

	internal void ImportUserItems(IUserStatistics statistics)
	{
		statistics.UpdateStatus("Importing User Items", MigrationState.Normal);
		_logger.Info("Importing user items");
		var importerHelper = new GMailUserItemImporter(_configuration, _user.ImportName,
			gmailSettingsService, adminService);
		importerHelper.ImportAccountSettings(statistics, _user, UserEmail);
	}

	/// <summary>
	/// Returns one GroupImporter per importer instance; it keeps the statistics passed on the first
	/// call.
	/// </summary>
	internal GroupImporter GetOrCreateUserDataCache(IUserStatistics statistics)
	{
		if (_documentImporter == null)
		{
			_documentImporter = new GroupImporter(_configuration, statistics, _user);
		}

		return _documentImporter;
	}
	protected override void CheckProceedPlatformMigration(UserConfiguration user, IUserStatistics statistics)
	{

	}
}
