/*
 * Adapts the Google services to IItemStateCheckService. User lookup, creation, common-state
 * recording and service checks go to the importer admin service, IMAP setup to the exporter, and
 * resource lookup and creation to the calendar resource service. The constructor stores each
 * dependency as given, including null, and the Has… properties report which are present. Callers
 * test them before using the matching members, which call the stored service directly.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.MigrationProcess.CheckItemState
{
	public class ItemStateCheckService : IItemStateCheckService
	{
		/// <summary>
		/// Target of every user-related call; HasImporter reports whether one was supplied.
		/// </summary>
		private GoogleAdminService m_importerAdmin;

		public ItemStateCheckService(
			GoogleAdminService itemImporter,
			GoogleAdminService itemExporter,
			GoogleCalendarResourceService resourceCreator)
		{
			m_importerAdmin = itemImporter;
			Setexporter(itemExporter);
			SetResourceCreator(resourceCreator);
		}

		GoogleAdminService m_exporter;
		private GoogleAdminService GetExporter() => m_exporter;
		private void Setexporter(GoogleAdminService value) => m_exporter = value;

		private GoogleCalendarResourceService m_calendarResourceService;
		private GoogleCalendarResourceService GetResourceCreator() => m_calendarResourceService;
		private void SetResourceCreator(GoogleCalendarResourceService value) => m_calendarResourceService = value;

		public bool HasImporter => m_importerAdmin != null;
		public bool HasExporter => GetExporter() != null;
		public bool HasResourceCreator => GetResourceCreator() != null;

		public UserCheckState UserExists(string userEmail) => m_importerAdmin.UserExists(userEmail);

		/// <summary>
		/// Hands on the statistics' UserStatistics rather than the item statistics object itself.
		/// </summary>
		public void CheckCommonUserCheckStates(Core.IItemStatistics statistics, 
			string userEmail, UserCheckState userState) =>	
			m_importerAdmin.CheckCommonUserCheckStates(statistics.UserStatistics, userEmail, userState);

		public void CreateUser(string userEmail, string givenName, string familyName, string password) =>
			m_importerAdmin.CreateUser(userEmail, givenName, familyName, password);

		public bool CheckServices(UserConfiguration user, out List<string> serviceErrors, out List<string> serviceExceptions)
		{
			return m_importerAdmin.CheckServices(user, out serviceErrors, out serviceExceptions);
		}

		/// <summary>
		/// Goes to the exporter, not the importer, so it depends on HasExporter.
		/// </summary>
		public void EnsureIMAP(string exportName) => GetExporter().EnsureImap(exportName);

		/// <summary>
		/// Looks the resource up by its import name alone.
		/// </summary>
		public bool ResourceExists(string importName) => GetResourceCreator().ResourceExists(importName);

		public void CreateResource(string importName, string givenName, 
			string familyName, string password) => 
			GetResourceCreator().CreateResource(importName, givenName, familyName, password);
	}
}
