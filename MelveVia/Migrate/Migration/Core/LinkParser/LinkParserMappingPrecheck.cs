using System;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Common;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.LicenseV2;

namespace MelveVia.Migrate.Migration.Core.LinkParser
{
	/// <summary>
	/// Pre-check for the link parser.
	/// Users without any entries in their document_mapping table are marked as failed for the link parser phase.
	/// </summary>
	public sealed class LinkParserMappingPrecheck : ILinkParserMappingPrecheck
	{
		/// <summary>
		/// Arguments are the SQL connection string and the import domain, in that order.
		/// </summary>
		private readonly Func<string, string, IInternalDocumentMappingRepository> RepositoryFactory;
		private readonly Func<Configuration, IDbAccess> UserStatisticsDbAccessFactory;
		private readonly Func<Configuration, IDbAccess> DocumentRecordDbAccessFactory;

		public LinkParserMappingPrecheck(
			Func<string, string, IInternalDocumentMappingRepository> repositoryFactory,
			Func<Configuration, IDbAccess> userStatisticsDbAccessFactory,
			Func<Configuration, IDbAccess> documentRecordDbAccessFactory)
		{
			RepositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
			UserStatisticsDbAccessFactory = userStatisticsDbAccessFactory ?? throw new ArgumentNullException(nameof(userStatisticsDbAccessFactory));
			DocumentRecordDbAccessFactory = documentRecordDbAccessFactory ?? throw new ArgumentNullException(nameof(documentRecordDbAccessFactory));
		}

		/// <summary>
		/// This step only applies when doing cloud migratio to the google drive.
		/// </summary>
		public bool IsApplicable(Configuration configuration, UserConfiguration user, bool checkUsersOnly)
		{
			// Validated before checkUsersOnly is read, so null arguments throw even when the
			// answer would be false.
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(user, nameof(user));

			// A users-only check never runs this precheck.
			if(checkUsersOnly)
			{
				return false;
			}
			var platform = configuration.MigrationPlatform;
			bool platformOk = 
				platform == MigrationPlatformExport.GoogleAppsMigration || 
				platform == MigrationPlatformExport.Office365;

			// Both sides must match: the export must be Google or Office365 and the import must be
			// Google.
			if(!platformOk || !PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport))
			{
				return false;
			}

			// Users excluded from processing or from link parsing are skipped.
			if(!user.ProcessUser || !user.ProcessLinksParser)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Checks whether the user has document mappings; if not, the link parser phase is marked as failed for the user.
		/// </summary>
		public void Check(Configuration configuration, UserConfiguration user)
		{
			ThrowIf.Argument.IsNull(configuration, nameof(configuration));
			ThrowIf.Argument.IsNull(user, nameof(user));
			//ensure the document record schema exists
			{
				// The document record schema is checked before counting mappings, so the count
				// reads against existing tables.
				var dbRecord = DocumentRecordDbAccessFactory(configuration);
				dbRecord.CheckSchema();
			}
			var repository = RepositoryFactory(configuration.SqlConnectionString, configuration.ImportDomain);
			// Mappings are counted by ImportName, the same value written as UserId below.
			var count = repository.CountDocumentMappingsForUser(user.ImportName);

			//user is ok to add to config
			if (count > 0)
			{
				return;
			}
			//otherwise mark the link parser phase as failed for the user
			var userStatistics = UserStatisticsDbAccessFactory(configuration);
			var userStatisticsEntity = new UserStatistics()
			{
				UserId = user.ImportName
			};
			// Records the ServiceLinkParser phase as Failed in user statistics for this user.
			userStatistics.SaveSingleObject(userStatisticsEntity, new Dictionary<string, object>()
			{
				[PropertyNames.MigrationPhase] = MigrationPhaseTypes.ServiceLinkParser.ToString(),
				[PropertyNames.MigrationStatus] = MigrationState.Failed.ToString()
			});
			// Flags the user so the failure is visible to the caller after the statistics row is
			// written.
			user.PreMigrationStepFail = true;
		}
	}
}
