/*
 * Builds one GoogleVaultDocumentExporter per message id, each sharing the same configuration, user
 * settings and optional database access; when that access is null, each exporter creates its own
 * for the metadata cache.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class GoogleVaultDocumentExporterFactory : IGoogleVaultDocumentExporterFactory
{
    private readonly Configuration _configuration;
    private readonly UserConfiguration _userConfiguration;
    private readonly IDbAccess? _dbAccess;

    public GoogleVaultDocumentExporterFactory(
        Configuration configuration,
        UserConfiguration userConfiguration,
        IDbAccess? dbAccess = null)
    {
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(userConfiguration);
        _configuration = configuration;
        _userConfiguration = userConfiguration;
        _dbAccess = dbAccess;
    }

    public IGoogleVaultDocumentExporter CreateExporter(string messageId)
    {
        return new GoogleVaultDocumentExporter(_configuration, _userConfiguration, messageId, _dbAccess);
    }
}
