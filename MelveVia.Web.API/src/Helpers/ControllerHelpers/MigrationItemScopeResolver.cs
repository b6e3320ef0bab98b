using MelveVia.Migrate.Common;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.Extensions.Logging;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace MelveVia.Web.API.Helpers.ControllerHelpers
{
    /// <summary>
    /// Default implementation of <see cref="IMigrationItemScopeResolver"/>.
    /// </summary>
    public class MigrationItemScopeResolver : IMigrationItemScopeResolver
    {
        /// <summary>
        /// Gets the canonical missing-items message used by resolver-backed migration-run endpoints.
        /// </summary>
        public const string NotFoundMessage = "One or more migration items were not found in the specified batch.";

        private readonly IAuthorizationRepository _authRepo;
        private readonly IMigrationItemRepository _itemRepo;
        private readonly ILogger<MigrationItemScopeResolver> _logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationItemScopeResolver"/> class.
        /// </summary>
        /// <param name="authorizationRepository">Authorization repository used for scope checks.</param>
        /// <param name="migrationItemRepository">Migration item repository used for batch-scoped item reads.</param>
        /// <param name="logger">Logger used for operational warnings.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="authorizationRepository"/>, <paramref name="migrationItemRepository"/>, or <paramref name="logger"/> is <see langword="null"/>.</exception>
        public MigrationItemScopeResolver(IAuthorizationRepository authorizationRepository, IMigrationItemRepository migrationItemRepository,
            ILogger<MigrationItemScopeResolver> logger)
        {
            // All three dependencies are required; construction fails fast instead of failing on
            // first use.
            _authRepo = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
            _itemRepo = migrationItemRepository ?? throw new ArgumentNullException(nameof(migrationItemRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Validates caller access and resolves the six-field migration-run queue rows for the supplied batch scope.
        /// </summary>
        /// <param name="configurationId">Migration batch identifier from the request body.</param>
        /// <param name="migrationItemIds">Migration item identifiers requested by the caller.</param>
        /// <returns>The resolved migration run queue rows sourced through the lean ref projection.</returns>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="migrationItemIds"/> is <see langword="null"/>.</exception>
        /// <exception cref="ForbiddenException">Thrown when the caller cannot access the migration batch.</exception>
        /// <exception cref="BadRequestException">Thrown when <paramref name="migrationItemIds"/> is empty.</exception>
        /// <exception cref="NotFoundException">Thrown when one or more requested IDs do not belong to the specified batch.</exception>
        public List<MigrationItemRef> ResolveOrThrow(Guid configurationId, List<int> migrationItemIds)
        {
            // The null check runs before authorization, so a null list gives ArgumentNullException
            // rather than Forbidden.
            ThrowIf.Argument.IsNull(migrationItemIds, nameof(migrationItemIds));

            // Access is checked before the empty-list rule, so a caller without access to the
            // batch gets Forbidden even for an empty list. Duplicate ids are removed so the count
            // check below holds, e.g. [5, 5, 7] becomes [5, 7], and two returned rows count as a
            // full match.
            var normalizedIds = EnsureAuthorized(configurationId, migrationItemIds);
            var migrationRunRows = _itemRepo.GetRefsByIds(configurationId, normalizedIds);

            // A shorter result means at least one requested id is not in this batch. The
            // comparison relies on the ids being distinct and on the repository returning at most
            // one row per id.
            if (migrationRunRows.Count != normalizedIds.Count)
            {
                ThrowMissingItems(configurationId, normalizedIds, migrationRunRows.Select(x => x.Id));
            }

            return migrationRunRows;
        }

        /// <summary>
        /// Validates caller access and resolves one migration item inside the supplied batch.
        /// </summary>
        /// <param name="configurationId">Migration batch identifier.</param>
        /// <param name="migrationItemId">Migration item identifier.</param>
        /// <returns>The resolved migration item.</returns>
        public MigrationItem ResolveOrThrow(Guid configurationId, int migrationItemId)
        {
            var normalizedIds = EnsureAuthorized(configurationId, [migrationItemId]);
            var migrationItems = _itemRepo.GetByIds(configurationId, normalizedIds).ToList();

            if (migrationItems.Count != normalizedIds.Count)
            {
                ThrowMissingItems(configurationId, normalizedIds, migrationItems.Select(x => x.Id));
            }

            // Single cannot fail here: the normalized list has exactly one id, and the row count
            // was just checked to match it.
            return migrationItems.Single();
        }

        private List<int> EnsureAuthorized(Guid configurationId, List<int> migrationItemIds)
        {
            if (!_authRepo.IsUserCanAccessToConfigurationData(configurationId))
            {
                throw new ForbiddenException("You are not allowed to access data in this migration batch.");
            }

            // An empty list is rejected only after access passes. Otherwise ResolveOrThrow would
            // query for nothing and report success with zero rows.
            if (migrationItemIds.Count == 0)
            {
                throw new BadRequestException("At least one migration item id is required.");
            }

            return migrationItemIds.Distinct().ToList();
        }

        /// <summary>
        /// DoesNotReturn tells flow analysis that callers do not continue past this call.
        /// </summary>
        [DoesNotReturn]
        private void ThrowMissingItems(Guid configurationId, List<int> requestedIds, IEnumerable<int> resolvedIds)
        {
            // Both id lists are logged so the missing ids can be found from the log. The response
            // keeps the generic NotFoundMessage and does not say which ids failed.
            _logger.LogWarning(
                "Migration item resolution returned fewer rows than requested. configurationId={ConfigurationId}, requestedIds=[{RequestedIds}], resolvedIds=[{ResolvedIds}]",
                configurationId, string.Join(',', requestedIds), string.Join(',', resolvedIds));
            throw new NotFoundException(NotFoundMessage);
        }
    }
}
