/*
 * Carries the identity, passwords, delegation flag and authentication settings that the service
 * resolver needs for one export mailbox, and builds them from configuration. The factories for
 * configured users and for scanned items both reduce to one private builder, which derives the
 * mailbox email, the delegation flag and the password. The public-folder factory fills the fields
 * directly.
 */
using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
	public partial class ExchangeServiceResolverArgs
	{
		public string UserId { get; set; }
		public string UserEmail { get; set; }
		public string UserPassword { get; set; }

		public UserType? UserType { get; set; }

		public string AdminEmail { get; set; }
		public string AdminPassword { get; set; }
		public bool UseDelegation { get; set; }
		/// <summary>
		/// Defaults to true, so resolution goes through the shared URL cache unless a caller turns
		/// it off.
		/// </summary>
		public bool UseServiceUrlCache { get; set; } = true;
		public AuthenticatedServiceConfiguration AuthenticationConfiguration { get; set; }

		public static ExchangeServiceResolverArgs FromConfigurationForPublicFolderExport(Configuration configuration)
		{
			return new ExchangeServiceResolverArgs
			{
				UserId = "PublicFolders",
				AdminEmail = configuration.ExchangeWsAdminNameExport,
				AdminPassword = configuration.ExchangeWsAdminPasswordExport,
				UserEmail = configuration.ExchangeWsPublicFolderUserNameExport,
				UserPassword = configuration.ExchangeWsAdminPasswordExport,
				UseDelegation = true,
				AuthenticationConfiguration = new AuthenticatedServiceConfiguration(configuration, true)
			};
		}

		public static ExchangeServiceResolverArgs FromConfigurationForUserExport(Configuration configuration, UserConfiguration user)
		{
			// Shared mailboxes set the first flag, while site and public folder mailboxes set the
			// second; either flag turns on delegation. The import name becomes the user ID, and
			// the export name drives the email.
			return FromConfigurationForUserExport(
				configuration,
				user.ImportName,
				user.ExportObjectType == Core.UserType.SharedMailbox,
				user.ExportObjectType == Core.UserType.SiteMailbox || user.ExportObjectType == Core.UserType.PublicFolderMailbox,
				user.ExportName,
				user.ExportObjectType
			);
		}

		public static ExchangeServiceResolverArgs FromConfigurationForUserExport(Configuration configuration, ItemToScan user)
		{
			// The flags here use exact, case-sensitive string equality, while ParseUserType maps
			// the same string onto the enum separately.
			return FromConfigurationForUserExport(
				configuration,
				user.ExportUserName,
				user.ExportType.Equals("SharedmailboxMigration"),
				user.ExportType.Equals("SiteMailboxMigration"),
				user.ExportUserName,
				ParseUserType(user.ExportType)
			);
		}

		private static UserType? ParseUserType(string value)
		{
			// Empty or unparsable strings give null, which leaves the user type unset.
			if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, out UserType type))
			{
				return type;
			}

			return null;
		}

		private static ExchangeServiceResolverArgs FromConfigurationForUserExport(
			Configuration configuration,
			string userId,
			bool isSharedMailbox,
			bool isMetaMailbox,
			string exportName,
			UserType? userType)
		{
			var authConfig = new AuthenticatedServiceConfiguration(configuration, true);

			// The admin password serves as the user password by default, and only the
			// OwnCredentials branch below may replace it.
			var args = new ExchangeServiceResolverArgs
			{
				UserId = userId,
				AdminEmail = configuration.ExchangeWsAdminNameExport,
				AdminPassword = configuration.ExchangeWsAdminPasswordExport,
				UserPassword = configuration.ExchangeWsAdminPasswordExport,

				UseDelegation = isSharedMailbox || isMetaMailbox,
				AuthenticationConfiguration = authConfig,
				UserType = userType
			};

			// Shared mailboxes authenticate as the configured public folder user rather than under
			// their own name.
			if (isSharedMailbox)
			{
				args.UserEmail = configuration.ExchangeWsPublicFolderUserNameExport;
			}
			else
			{
				// An export name that is not a valid email gets the configured domain appended.
				// For example, name N with domain D becomes N@D.
				args.UserEmail = StringUtil.IsValidEmail(exportName)
					? exportName
					: $"{exportName}@{configuration.ExchangeWsDomainNameExport}";
			}

			// Overrides the admin password with the user's specific password when OwnCredentials are used
			// but only if a user with that name actually exists in configuration
			if (configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.OwnCredentials)
			{
				var user = configuration.LocateUserFromExportName(exportName);
				// If no configured user matches the export name, the admin password stays in
				// place.
				if (user != null)
				{
					args.UserPassword = user.Password;
				}
			}

			return args;
		}
	}
}
