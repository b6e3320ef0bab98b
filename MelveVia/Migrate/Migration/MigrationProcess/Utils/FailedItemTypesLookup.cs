/*
 * Looks up which message types have failed items for a user in the current migration. It reads
 * them from a retry repository bound to the configuration's SQL connection string and import
 * domain.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using NLog;

namespace MelveVia.Migrate.Migration.MigrationProcess.Utils
{
    public class FailedItemTypesLookup : IFailedItemTypesLookup
    {
        private readonly Core.Configuration _configuration;
        private readonly IDomainFailedItemRetryRepository _domainFailedItemRetryRepository;

        /// <summary>
        /// Both arguments are required. The repository is built once here and reused for every
        /// lookup.
        /// </summary>
        public FailedItemTypesLookup(Core.Configuration configuration, IRepositoryFactory repositoryFactory)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            var factory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
            _domainFailedItemRetryRepository = factory.BuildDomainFailedItemRetryRepository(_configuration.SqlConnectionString, _configuration.ImportDomain);
        }

        private static readonly Logger Logger = LogManager.GetLogger("FailedItemTypesLookup");

        /// <summary>
        /// userId must not be empty, and the configuration's ApplicationName must parse as a Guid,
        /// which becomes the key passed to the repository; otherwise an ArgumentException is thrown
        /// before any query runs.
        /// </summary>
        public IReadOnlyCollection<MessageType> GetTypesWithFailedItems(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            if (Guid.TryParse(_configuration.ApplicationName, out var appGuid))
            {
               return _domainFailedItemRetryRepository.GetFailedItemTypesForUser(appGuid, userId);
            }
            throw new ArgumentException("Can not parse application name.");
        }
    }
}
