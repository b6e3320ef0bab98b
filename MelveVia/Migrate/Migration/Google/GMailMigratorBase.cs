/*
 * Holds the Google service clients a mail migrator uses and runs a connection check against each
 * Google API, either for the configured UserEmail or for an address passed in. The admin, settings
 * and People clients are handed in through the internal setters or fields. The user, group,
 * settings and contacts tests call those fields directly, so the matching setter must run before
 * them. The other tests build their own clients from the configuration. None of the tests returns
 * a value; each only makes the probing calls, and most pass their export flag on to choose the
 * direction.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google.PeopleApi;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Google.Export.Spaces;
using Google.GData.Client;
using MelveVia.Migrate.Migration.Google.LinkParser;

namespace MelveVia.Migrate.Migration.Google
{
	public abstract class GMailMigratorBase : UserExporterBase
	{
		private string _userEmail;
		private string _testDomain;

		/// <summary>
		/// Each Get/Set pair below reads or replaces the same internal field, so assigning the
		/// field directly and calling the setter have the same effect.
		/// </summary>
		internal GoogleMailService mailService;
		internal IGooglePeopleServiceWrapper peopleService;
		internal GMailSettingsService gmailSettingsService;
		internal GoogleAdminService adminService;

		protected GMailMigratorBase(Configuration configuration)
			: base(configuration)
		{
		}

		/// <summary>
		/// Used as the account for the settings, contacts, calendar, Drive, tasks, Spaces and
		/// Docs/Sheets/Slides checks.
		/// </summary>
		public string UserEmail
		{
			get { return _userEmail; }
			set { _userEmail = value; }
		}

		public string TestDomain
		{
			get { return _testDomain; }
			set { _testDomain = value; }
		}

		internal GoogleMailService GetMailService()
		{
			return mailService;
		}

		internal void SetMailService(GoogleMailService googleMailService)
		{
			mailService = googleMailService;
		}

		internal IGooglePeopleServiceWrapper GetPeopleService()
		{
			return peopleService;
		}

		internal void SetPeopleService(IGooglePeopleServiceWrapper googlePeopleService)
		{
			peopleService = googlePeopleService;
		}

		internal GMailSettingsService GetSettingsService()
		{
			return gmailSettingsService;
		}

		internal void SetSettingsService(GMailSettingsService settingsService)
		{
			gmailSettingsService = settingsService;
		}

		internal GoogleAdminService GetAdminService()
		{
			return adminService;
		}

		internal void SetAdminService(GoogleAdminService googleAdminService)
		{
			adminService = googleAdminService;
		}

		private UserConfiguration CreateUserConfiguration()
		{
			// The user's email is used as the export name for the probes below.
			return new UserConfiguration(_configuration)
			{
				ExportName = UserEmail
			};
		}

		public void TestUserService()
		{
			// Relies on adminService having been set through SetAdminService or the field.
			adminService.TestUsers();
		}

		public void TestGroupService()
		{
			adminService.TestGroups();
		}

		public void TestSettingsService()
		{
			// Reading the POP setting for the configured user serves as the settings-service
			// connectivity check.
			gmailSettingsService.GetPop(UserEmail);
		}

		public void TestContactsService()
		{
			// peopleService must already be set; the exporter is given it rather than creating its
			// own.
			var contactsExporter = new ContactsExporter(_configuration, CreateUserConfiguration(), peopleService);
			contactsExporter.VerifyConnection();
		}

		public void TestCalendarService(bool export)
		{
			//test import, to test create calendar
			var googleCalendarImporter = new GoogleCalendarImporter(_configuration, new UserConfiguration(_configuration) { ImportName = UserEmail }, adminService);
			googleCalendarImporter.RefreshCalendars(export);
		}

		public void TestDriveService(bool export)
		{
			var userConfig = CreateUserConfiguration();

			// Use ImportName if available, otherwise fall back to ExportName
			if (string.IsNullOrEmpty(userConfig.ImportName))
			{
				// CreateUserConfiguration fills only ExportName, so this copy gives the Drive
				// reader the user's email as ImportName too.
				userConfig.ImportName = userConfig.ExportName;
			}

			// The using block disposes the reader as soon as the connection check returns or
			// throws.
			using (var googleDriveReader = new GoogleDriveReader(_configuration, userConfig, null, null, null, null, null, export, GetFailedItemManager()))
			{
				googleDriveReader.VerifyConnection(export);
			}
		}

		public void TestTasksService(bool export)
		{
			var googleTaskExporter = new GoogleTaskExporter(_configuration, CreateUserConfiguration(), null, export);
			googleTaskExporter.TestConnection();
		}

		public void TestDocsService(bool export)
		{
			// Each editor check builds its own factory and client for UserEmail in the requested
			// direction.
			var googleDocsFactory = new GoogleServiceFactory(_configuration);
			var service = googleDocsFactory.Docs(UserEmail, export);
			// Requests a document id that is expected not to exist; GoogleEditorApiProbe decides
			// which outcome counts as reachable.
			GoogleEditorApiProbe.Execute(() => service.Documents.Get("melvevia-link-parser-connection-probe-does-not-exist").Execute());
		}

		public void TestSheetsService(bool export)
		{
			var googleSheetsFactory = new GoogleServiceFactory(_configuration);
			var service = googleSheetsFactory.Sheets(UserEmail, export);
			// Same missing-id probe as the Docs check, made against the Sheets API.
			GoogleEditorApiProbe.Execute(() => service.Spreadsheets.Get("melvevia-link-parser-connection-probe-does-not-exist").Execute());
		}

		public void TestSlidesService(bool export)
		{
			var googleSlidesFactory = new GoogleServiceFactory(_configuration);
			var service = googleSlidesFactory.Slides(UserEmail, export);
			GoogleEditorApiProbe.Execute(() => service.Presentations.Get("melvevia-link-parser-connection-probe-does-not-exist").Execute());
		}

		public void TestResourceCalendarService(string emailAddress, bool export)
		{
			// Unlike most checks, this one targets the emailAddress argument instead of UserEmail.
			var googleCalendarResourceService = new GoogleCalendarResourceService(_configuration, emailAddress, export);
			googleCalendarResourceService.TestConnection();
		}

		public void TestEmailIndividual(string emailAddress)
		{
			// Looks up the individual-mail service-account credential for the given address; the
			// check ends once a usable token exists.
			var serviceAccountCredentialEmail = ServiceBase.GetServiceAccountCredentialEmail(_configuration, emailAddress);

			// A new token is requested only when none is cached or the cached one has expired; a
			// live token is left as is.
			if (string.IsNullOrEmpty(serviceAccountCredentialEmail.AccessToken) || DateTime.UtcNow >= serviceAccountCredentialEmail.TokenExpiry)
			{
				// The token helper is created with the Export direction here, whatever direction
				// the caller is testing.
				var tokenHelper = new GoogleTokenHelper(_configuration, Core.Enums.Direction.Export);
				OAuthUtil.GetServiceAccountAccessToken(serviceAccountCredentialEmail,
					tokenHelper.OAuth2TokenIssued);
			}
		}

		public void TestEmailGMailApi(string emailAddress, bool export)
		{
			// Uses the passed address and its name part, not UserEmail, so any mailbox can be
			// checked.
			var googleMailService = new GoogleMailService(_configuration, emailAddress, StringUtil.GetEmailNamePart(emailAddress));
			googleMailService.TestGMailApi(export);
		}

		public void TestEmailGroups(string emailAddress)
		{
			var serviceAccountCredentialGroup = ServiceBase.GetServiceAccountCredentialGroups(_configuration, emailAddress);

			// Same token check as for individual mail, using the groups credential.
			if (string.IsNullOrEmpty(serviceAccountCredentialGroup.AccessToken) || DateTime.UtcNow >= serviceAccountCredentialGroup.TokenExpiry)
			{
				var tokenHelper = new GoogleTokenHelper(_configuration, Core.Enums.Direction.Export);
				// Fetches a token for the groups credential; like the individual check, nothing
				// else is called on it.
				OAuthUtil.GetServiceAccountAccessToken(serviceAccountCredentialGroup,
					tokenHelper.OAuth2TokenIssued);
			}
		}

		public void TestSpacesService(bool export, string email)
		{
			// The user configuration carries UserEmail as ExportName, while the email argument
			// names the account whose Spaces are checked.
			var uc = CreateUserConfiguration();
			var spacesExporter = new GoogleSpacesExporter(_configuration, uc, email, export);
			// Both the user-level and the admin-level Spaces connections are checked; the admin
			// check runs only if the first one does not throw.
			spacesExporter.TestConnection();
			spacesExporter.TestConnectionAdmin();
		}
	}
}
