using System;
using System.Collections.Generic;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;

using Newtonsoft.Json;

using NLog;

namespace MelveVia.Migrate.Migration.Core.OAuth.MicrosoftGraph
{
    /// <summary>
    /// Provides access to OAuth tokens for Microsoft Graph requests.
    /// </summary>
    public class MicrosoftGraphTokenProvider : IMicrosoftGraphTokenProvider
    {
        private readonly IRepositoryFactory repositoryFactory;
        private static readonly Logger logger = LogManager.GetLogger(nameof(MicrosoftGraphTokenProvider));

        /// <summary>
        /// Initializes a new instance of the <see cref="MicrosoftGraphTokenProvider"/> class.
        /// </summary>
        /// <param name="repositoryFactory">Repository factory for SQL-backed auth storage.</param>
        public MicrosoftGraphTokenProvider(IRepositoryFactory repositoryFactory)
        {
            this.repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(nameof(repositoryFactory));
        }

        /// <summary>
        /// Gets a Microsoft Graph OAuth cache token from the appropriate endpoint store.
        /// </summary>
        /// <param name="configuration">Migration configuration to use.</param>
        /// <param name="platformType">Platform being migrated.</param>
        /// <param name="tokenIdentifier">Identifier of the token to retrieve.</param>
        /// <returns>Microsoft Graph OAuth cache data.</returns>
        public MicrosoftGraphOAuthCache GetToken(Configuration configuration, PlatformType platformType, string tokenIdentifier)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));

            int connectionId = GetConnectionId(configuration, platformType);
            // A connection id of 0 means no SQL tenant, so the token comes from the
            // configuration-based store even in a multi-server migration. SaveToken routes the
            // same way, so reads and writes use one store.
            if (!configuration.MultiServerMigration || connectionId == 0)
            {
                return MicrosoftGraphTokenHelper.GetToken(configuration, tokenIdentifier);
            }

            // A negative connection id reaches this branch and is rejected by the overload's
            // IsNegativeOrZero check.
            return GetToken(configuration.SqlConnectionString, connectionId, tokenIdentifier, configuration.Key);
        }

        /// <summary>
        /// Gets a Microsoft Graph OAuth cache token from SQL-backed storage.
        /// </summary>
        /// <param name="sqlConnectionString">SQL connection string.</param>
        /// <param name="connectionId">Connection ID used as the SQL tenant key.</param>
        /// <param name="tokenIdentifier">Identifier of the token to retrieve.</param>
        /// <param name="key">Encryption key.</param>
        /// <returns>Microsoft Graph OAuth cache data.</returns>
        public MicrosoftGraphOAuthCache GetToken(string sqlConnectionString, int connectionId, string tokenIdentifier, string key)
        {
            // connectionId must be positive and key non-empty. The row is looked up by the pair of
            // connection id and tokenIdentifier.
            ThrowIf.Argument.IsNull(sqlConnectionString, nameof(sqlConnectionString));
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            ThrowIf.Argument.IsEmpty(key, nameof(key));

            var authDataRepository = repositoryFactory.BuildAuthDataRepository(sqlConnectionString, key);
            var tokenResult = authDataRepository.Get(connectionId, tokenIdentifier);
            // A missing row yields null rather than an exception, so callers have to check for it.
            if (tokenResult == null)
            {
                return null;
            }

            return JsonConvert.DeserializeObject<MicrosoftGraphOAuthCache>(tokenResult.Data);
        }

        /// <summary>
        /// Saves a Microsoft Graph OAuth cache token to the appropriate endpoint store.
        /// </summary>
        /// <param name="configuration">Migration configuration to use.</param>
        /// <param name="platformType">Platform being migrated.</param>
        /// <param name="tokenIdentifier">Identifier of the token to save.</param>
        /// <param name="microsoftGraphToken">Microsoft Graph token data to save.</param>
        public void SaveToken(Configuration configuration, PlatformType platformType, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            ThrowIf.Argument.IsNull(microsoftGraphToken, nameof(microsoftGraphToken));

            int connectionId = GetConnectionId(configuration, platformType);
            // Same routing rule as GetToken: SQL storage is used only when MultiServerMigration is
            // on and the connection id is non-zero.
            if (!configuration.MultiServerMigration || connectionId == 0)
            {
                MicrosoftGraphTokenHelper.OAuth2TokenSave(configuration, tokenIdentifier, microsoftGraphToken);
                return;
            }

            SaveTokenForConnection(connectionId, configuration.SqlConnectionString, configuration.Key, tokenIdentifier, microsoftGraphToken);
        }

        /// <summary>
        /// Saves a Microsoft Graph OAuth cache token for a specific connection ID.
        /// </summary>
        /// <param name="connectionId">Connection ID to save token for.</param>
        /// <param name="connectionString">SQL connection string.</param>
        /// <param name="key">Encryption key.</param>
        /// <param name="tokenIdentifier">Identifier of the token to save.</param>
        /// <param name="microsoftGraphToken">Microsoft Graph token data to save.</param>
        public void SaveTokenForConnection(int connectionId, string connectionString, string key, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken)
        {
            ThrowIf.Argument.IsNegativeOrZero(connectionId, nameof(connectionId));
            ThrowIf.Argument.IsEmpty(connectionString, nameof(connectionString));
            ThrowIf.Argument.IsEmpty(key, nameof(key));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            ThrowIf.Argument.IsNull(microsoftGraphToken, nameof(microsoftGraphToken));

            // The token is stored as its Json.NET serialization. GetToken reads the same Data
            // field back by connection id and identifier.
            var entry = new AuthDataEntry
            {
                ConnectionId = connectionId,
                Identifier = tokenIdentifier,
                Data = JsonConvert.SerializeObject(microsoftGraphToken)
            };

            // The repository is built on each call from the given connection string and key; this
            // class keeps no repository between calls.
            var authDataRepository = repositoryFactory.BuildAuthDataRepository(connectionString, key);
            authDataRepository.InsertOrUpdate(entry);
        }

        /// <summary>
        /// Saves a Microsoft Graph OAuth cache token to the default configured storage.
        /// </summary>
        /// <param name="configuration">Migration configuration to use.</param>
        /// <param name="tokenIdentifier">Identifier of the token to save.</param>
        /// <param name="microsoftGraphToken">Microsoft Graph token data to save.</param>
        public void SaveToken(Configuration configuration, string tokenIdentifier, MicrosoftGraphToken microsoftGraphToken)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(tokenIdentifier, nameof(tokenIdentifier));
            ThrowIf.Argument.IsNull(microsoftGraphToken, nameof(microsoftGraphToken));

            // This overload ignores MultiServerMigration and connection ids, and it always writes
            // to the configuration-based store.
            MicrosoftGraphTokenHelper.OAuth2TokenSave(configuration, tokenIdentifier, microsoftGraphToken);
        }

        /// <summary>
        /// Forwards delegated scope validation to MicrosoftGraphTokenHelper.
        /// </summary>
        public string ValidateDelegatedScopes(string validateScopes, HashSet<string> requiredScopes = null)
        {
            return MicrosoftGraphTokenHelper.ValidateDelegatedScopes(validateScopes, requiredScopes);
        }

        /// <summary>
        /// Only PlatformType.Source uses SourceConnectionId; every other platform type resolves to
        /// DestinationConnectionId.
        /// </summary>
        private static int GetConnectionId(Configuration configuration, PlatformType platformType)
        {
            int connectionId = configuration.DestinationConnectionId;
            if (platformType == PlatformType.Source)
            {
                connectionId = configuration.SourceConnectionId;
            }

            return connectionId;
        }
    }
}
