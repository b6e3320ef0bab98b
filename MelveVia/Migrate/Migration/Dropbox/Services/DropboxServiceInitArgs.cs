/*
 * Validates the export user and user type, then gathers the retry count, admin email, client id,
 * token wrapper and token manager that Dropbox services read through IDropboxServiceInitArgs.
 * Shared-drive users given without a domain are turned into full addresses. The token manager is
 * either a connection-based one for multi-server runs or a single-server one built from this
 * object's own properties.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxServiceInitArgs : IDropboxServiceInitArgs
{
    private readonly int _maxRetryCount;
    private readonly string _adminEmail;
    private readonly string _clientId;
    private readonly Configuration _configuration;
    private readonly IDropboxTokensWrapper _dropboxTokenWrapper;
    private readonly IDropboxTokenManager _tokenManager;
    private bool _isTeamFolder;

    public DropboxServiceInitArgs(Configuration configuration, string exportUser, IRepositoryFactory repositoryFactory,
        UserType userType, IDropboxTokensWrapper? dropboxTokenWrapper = null)
    {
        ThrowIf.Argument.IsEmpty(exportUser);
        ThrowIf.Argument.IsNull(configuration);
        ThrowIf.Argument.IsNull(repositoryFactory);
        
        // Only team folders and shared drives are accepted; any other user type fails before any
        // field is set.
        if (userType != UserType.TeamFolder && userType != UserType.SharedDrive)
        {
            throw new DropboxExporterException($"User type {userType} is not valid. Expected TeamFolder or SharedDrive");
        }

        ExportUserEmail = exportUser;
        if (userType == UserType.SharedDrive && !StringUtil.IsValidEmail(ExportUserEmail))
        {
            ExportUserEmail = ExportUserEmail + "@" + configuration.DropboxDomain;
            if (!StringUtil.IsValidEmail(ExportUserEmail))
            {
                throw new DropboxExporterException(ExportUserEmail + " is not valid user import email.");
            }
        }

        // These fields must be assigned before the token manager is created, because the
        // single-server DropboxTokenManager reads ClientId, AdminEmail and DropboxTokenWrapper
        // through the properties backed by them.
        _maxRetryCount = configuration.DropboxRetryCountExport;
        _configuration = configuration;
        _adminEmail = configuration.DropboxAdminEmailExport;
        _clientId = "YOUR_DROPBOX_CLIENT_ID";
        // A wrapper built from the configuration is used when none is injected.
        _dropboxTokenWrapper = dropboxTokenWrapper ?? new DropboxTokensWrapper(configuration);
        
        // Initialize the appropriate token manager
        if (configuration.MultiServerMigration && configuration.SourceConnectionId > 0)
        {
            // For multi-server migration, use connection-aware token manager
            var authDataRepository = repositoryFactory.BuildAuthDataRepository(configuration.SqlConnectionString, configuration.Key);
            // This path is taken only when MultiServerMigration is set and SourceConnectionId is
            // positive, with the auth repository built from the SQL connection string and key.
            _tokenManager = new ConnectionBasedDropboxTokenManager(configuration, authDataRepository, configuration.SourceConnectionId);
        }
        else
        {
            // Single server token manager
            _tokenManager = new DropboxTokenManager(configuration, ClientId, AdminEmail, DropboxTokenWrapper);
        }
        // IsTeamFolder is set last and, unlike the other values, stays writable after
        // construction.
        IsTeamFolder = userType == UserType.TeamFolder;
    }

    public int MaxRetryCount => _maxRetryCount;
    public string ExportUserEmail { get; }
    public string AdminEmail => _adminEmail;
    public string ClientId => _clientId;
    public Configuration Configuration => _configuration;
    public IDropboxTokensWrapper DropboxTokenWrapper => _dropboxTokenWrapper;
    public IDropboxTokenManager TokenManager => _tokenManager;

    public bool IsTeamFolder
    {
        get => _isTeamFolder;
        set => _isTeamFolder = value;
    }
}
