/*
 * Builds the list of accounts to migrate from a Dropbox team. Each team member with an email
 * becomes a user entry, and then each named team folder becomes an entry whose object type depends
 * on the configured import platform. The constructor keeps the configuration and creates an SDK
 * service. GetAllUsers reads members and namespaces through that service, and
 * GetGenericNameSpaceType picks the team folder type. Every entry shares the same configuration
 * object and gets its own generated password.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using Dropbox.Api.Team;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

/// <summary>
/// Service to do admin operations with Dropbox
/// This service uses the App settings <see cref="Dropbox.Api.DropboxTeamClient"/>
/// operations that require the App settings are here <see cref="https://dropbox.github.io/dropbox-sdk-dotnet/html/P_Dropbox_Api_DropboxTeamClient_AsAdmin.htm"/>
/// </summary>
public class DropboxAdminService
{
    private readonly MelveVia.Migrate.Migration.Core.Configuration migrationConfiguration;
    private readonly MelveVia.Migrate.Migration.Dropbox.Interfaces.IDropboxSdkService sdkService;//for user, namespaces

    public DropboxAdminService(MelveVia.Migrate.Migration.Core.Configuration configuration,DropboxServiceInitArgs dropboxServiceInitArgs)
    {
           ThrowIf.Argument.IsNull(configuration, nameof(configuration));

           migrationConfiguration = configuration;

           // The SDK service is built once here and reused by every GetAllUsers call.
           // dropboxServiceInitArgs is passed to the factory without a check of its own.
           var sdkClient = new MelveVia.Migrate.Migration.Dropbox.Services.DropboxServiceFactory().CreateDropboxSdkService(dropboxServiceInitArgs);

           sdkService = sdkClient;
    }

    /// <summary>
    /// Members come first and team folders after them, each in the order the service returns them.
    /// The optional token is checked once per item, so cancellation takes effect between entries,
    /// not inside GetTeamList or GetNamespacesList.
    /// </summary>
    public List<UserConfiguration> GetAllUsers(
        CancellationToken? cancellationToken = null)
    {
        var members = sdkService.GetTeamList();

        var accounts = new List<UserConfiguration>();

        foreach (var member in members)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            if (member == null || string.IsNullOrEmpty(member.Profile.Email))
            {
                // can't do anything without email so skip
                continue;
            }

            // ExportName is the lower-cased email, and ImportName is the lower-cased result of
            // StringUtil.GetEmailNamePart on that email. GivenName and FamilyName fall back to
            // empty strings when Name, or its surname, is null.
            accounts.Add(
                new UserConfiguration(migrationConfiguration)
                {
                    ExportName = member.Profile.Email.ToLowerInvariant(),
                    ImportName = StringUtil.GetEmailNamePart(member.Profile.Email).ToLowerInvariant(),
                    GivenName = member.Profile.Name == null ? string.Empty : member.Profile.Name.GivenName,
                    FamilyName = member.Profile.Name?.Surname == null ? string.Empty : member.Profile.Name.Surname,
                    ObjectType = MelveVia.Migrate.Migration.Core.UserType.User,
                    ExportObjectType = MelveVia.Migrate.Migration.Core.UserType.User,
                    ProcessDocuments = true,
                    Password = PasswordGenerator.Generate(10)
                });
        }

        // Only namespaces flagged as team folders are kept. The Where is lazy, so it runs as the
        // loop below enumerates.
        var namespaces = sdkService.GetNamespacesList()
                    .Where(x => x.NamespaceType.IsTeamFolder == true);

        foreach (var ns in namespaces)
        {
            cancellationToken?.ThrowIfCancellationRequested();

            //somehow some team folders come out with empty name so...ignore those
            if (!string.IsNullOrEmpty(ns.Name))
            {
                // For the File type the names get the literal prefix 'GetRootOdName'. A folder
                // named Finance gives ImportName 'GetRootOdNameFinance', GivenName 'GetRootOdName'
                // and FamilyName 'Finance'. Other types use Finance for both ImportName and
                // GivenName, with an empty FamilyName. Folder names are not lower-cased.
                var objType = GetGenericNameSpaceType();

                accounts.Add(
                    new UserConfiguration(migrationConfiguration)
                    {
                        ObjectType = objType,
                        ExportObjectType = MelveVia.Migrate.Migration.Core.UserType.TeamFolder,
                        ExportName = ns.Name,
                        ImportName = objType == MelveVia.Migrate.Migration.Core.UserType.File ? "GetRootOdName" + ns.Name : ns.Name,
                        GivenName = objType == MelveVia.Migrate.Migration.Core.UserType.File ? "GetRootOdName" : ns.Name,
                        FamilyName = objType == MelveVia.Migrate.Migration.Core.UserType.File ? ns.Name : string.Empty,
                        ProcessDocuments = true,
                        Password = PasswordGenerator.Generate(10)
                    });
            }
        }
        
        return accounts;
    }

    /// <summary>
    /// The Google check runs first, then BOX. Any other import platform treats team folders as
    /// ordinary users.
    /// </summary>
    private MelveVia.Migrate.Migration.Core.UserType GetGenericNameSpaceType()
    {
        //Team folders to Google shared drives
        if (PlatformHelper.IsGoogleImport(migrationConfiguration.MigrationPlatformImport))
        {
            return MelveVia.Migrate.Migration.Core.UserType.GoogleSharedDrive;
        }
        
        //Team folders to BOX files under a generic root object
        if (migrationConfiguration.MigrationPlatformImport == MigrationPlatformImport.BOX)
        {
            return MelveVia.Migrate.Migration.Core.UserType.File;
        }
        
        return MelveVia.Migrate.Migration.Core.UserType.User;
    }
}
