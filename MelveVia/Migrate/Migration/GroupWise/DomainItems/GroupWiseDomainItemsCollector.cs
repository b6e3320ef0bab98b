/*
 * Collects the source domain's user names and group names for a readiness check. ObtainDomainItems
 * chooses how to fetch GroupWise users from the configuration and turns each user into its export
 * name. It then asks a helper built by the factory for the groups. Both sets compare names
 * case-insensitively, and cancellation is checked between the steps. The service is disposed
 * whether collection succeeds or throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.DomainItems;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Common.MigrationReadiness;
using ObbeNo.Localization;
using NLog;

namespace MelveVia.Migrate.Migration.Groupwise.DomainItems
{
	public class GroupWiseDomainItemsCollector : BaseDomainItemsCollector
	{
		private static readonly Logger _logger = LogManager.GetLogger("GroupWiseDomainItemsCollector");

		private IGroupExporterHelperFactory _groupExporterHelperFactory;

		public GroupWiseDomainItemsCollector(Configuration configuration, IGroupExporterHelperFactory groupExporterHelperFactory, CancellationToken token) :
			base(configuration, token)
		{
			if (groupExporterHelperFactory == null)
			{
				throw new ArgumentNullException("groupExporterHelperFactory");
			}
			_groupExporterHelperFactory = groupExporterHelperFactory;
		}

		protected override DomainItemsResult ObtainDomainItems()
		{
			DomainItemsResult domainItems = new DomainItemsResult(_configuration.ExportDomain);
			GroupWise.GroupWiseService service = null;

			try
			{
				service = new MelveVia.Migrate.Migration.GroupWise.GroupWiseService();

				List<MelveVia.Migrate.Migration.GroupWise.GroupWiseUser> groupWiseUsers;
				// GroupWise 2014 has its own listing call. Other versions either read the system
				// address book, or connect by admin domain path when it is set (otherwise by
				// domain and tree name) before listing users.
				if (_configuration.MigrationPlatform == MigrationPlatformExport.GroupWise2014)
				{
					groupWiseUsers = service.GetGroupWise2014UserList(_configuration, PlatformHelper.IsResourceMigrationAllowed(_configuration.MigrationPlatformImport), _token);
				}
				else
				{
					if (_configuration.GroupWiseUsersFromSystemAddressBook)
					{
						groupWiseUsers = service.GetGroupWiseUserListAddressBook(_configuration, null, _token);
					}
					else
					{
						if (!string.IsNullOrEmpty(_configuration.GroupwiseAdminDomainPath))
						{
							service.Connect(_configuration.GroupwiseAdminDomainPath);
						}
						else
						{
							service.ConnectByDN(_configuration.GroupWiseDomain, _configuration.GroupWiseTreeName);
						}

						groupWiseUsers = service.GetGroupWiseUserList(PlatformHelper.IsResourceMigrationAllowed(_configuration.MigrationPlatformImport), _token);
					}
				}

				_token.ThrowIfCancellationRequested();

				// Duplicate export names collapse into one entry, so the user count can be lower
				// than the number of GroupWise users returned.
				domainItems.Users = new HashSet<String>(groupWiseUsers.ConvertAll(
					g =>
						GroupWise.GroupWiseUser.ToUserConfiguration(_configuration, g)).ToList().Select(g => g.ExportName),
					StringComparer.OrdinalIgnoreCase
					);

				// This fires before groups are fetched, reporting whatever group count the result
				// holds at this point.
				FireItemsObtainedEvent(domainItems.Users.Count, domainItems.Groups.Count);

				List<UserConfiguration> groups = GetGroups();

				_token.ThrowIfCancellationRequested();

				// Only group names are kept, each mapped to an empty member set; ToDictionary
				// throws if two export names differ only by case.
				domainItems.Groups = groups.ToDictionary(g => g.ExportName, g => new HashSet<string>(), StringComparer.OrdinalIgnoreCase);

				FireItemsObtainedEvent(domainItems.Users.Count, domainItems.Groups.Count);

				return domainItems;
			}
			finally
			{
				if (service != null)
				{
					service.Dispose();
				}
			}
		}

		protected override string FormatResultMessage(DomainItemsResult domainItems)
		{
			// Only the user count goes into the message, not the groups.
			return String.Format(ObbeNo.Localization.MigrationReadinessTests.SourceData_Success, domainItems.Domain, domainItems.Users.Count);
		}

		private List<UserConfiguration> GetGroups()
		{
			_logger.Debug("Getting groups...");

			List<UserConfiguration> result = new List<UserConfiguration>();

			IGroupsExporterHelper helper = _groupExporterHelperFactory.BuildGroupsExporterHelper(_configuration);
			try
			{
				// A null helper means groups are unsupported for this platform pair, so the empty
				// list is returned.
				if (helper != null)
				{
					result = helper.GetGroups().Select(g => new UserConfiguration(_configuration, g)).ToList();
					_logger.Debug("Found {ResultCount} groups", result.Count);
				}
				else
				{
					_logger.Debug("Groups not supported for current combination of source/destination platforms");
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Unable to get user list");

				throw;
			}

			return result;
		}

		protected override void LogError(Exception ex, string message)
		{
			_logger.Error(ex, message);
		}
	}
}
