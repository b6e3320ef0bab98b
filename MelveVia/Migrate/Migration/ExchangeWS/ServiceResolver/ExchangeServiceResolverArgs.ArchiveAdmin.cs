using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
	/// <summary>The sign-in the document (OneDrive / SharePoint) exporter uses.</summary>
	public partial class ExchangeServiceResolverArgs
	{
		/// <summary>
		/// The user's own export sign-in, acting as the given address with the export admin's
		/// credentials and without delegation. A name that is not an address gets the export
		/// domain; no name keeps the user's export address.
		/// </summary>
		public static ExchangeServiceResolverArgs FromConfigurationForArchiveAdmin(Configuration configuration, UserConfiguration user, string userIdExport)
		{
			var args = FromConfigurationForUserExport(configuration, user);
			if (!string.IsNullOrEmpty(userIdExport))
			{
				args.UserEmail = StringUtil.IsValidEmail(userIdExport)
					? userIdExport
					: $"{userIdExport}@{configuration.ExchangeWsDomainNameExport}";
			}

			args.UserPassword = configuration.ExchangeWsAdminPasswordExport;
			args.UseDelegation = false;
			return args;
		}
	}
}
