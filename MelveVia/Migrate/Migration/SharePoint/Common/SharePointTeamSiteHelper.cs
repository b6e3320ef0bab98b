/*
 * Turns an export site descriptor into a UserConfiguration entry that is added to the site list.
 * Display names, the import target name and the import object type are chosen from the import
 * platform and the export mode. The entry is set to process only the user and its documents.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class SharePointTeamSiteHelper
{
    private static readonly NLog.Logger _logger = NLog.LogManager.GetLogger(nameof(SharePointTeamSiteHelper));

    /// <summary>
    /// Adds the specified team/site to the user's configuration for export.
    /// </summary>
    /// <param name="configuration">The instance of <see cref="Configuration"/> containing the migration settings</param>
    /// <param name="siteConfig">The instance of <see cref="List{UserConfiguration}"/> to added the site to be exported</param>
    /// <param name="siteDetail">detail of the team/site</param>
    public static void AddUserConfiguration(Configuration configuration, List<UserConfiguration> siteConfig,
        ISharePointTeamSiteExport siteDetail)
    {
        string? givenName;
        string? familyName = null;

        // Display on Onedrive user
        if (configuration.MigrationPlatformImport != MigrationPlatformImport.OneDrive)
        {
            givenName = siteDetail.Name;
        }
        else
        {
            givenName = "Onedrive@Melvevia@Migration";
            familyName = siteDetail.Name;
        }

        string importName = string.Empty;

        // Sharepoint to Sharepoint migration
        if (configuration.IsExchangeWsExport())
        {
            // This branch needs both an import user name and a OneDrive import; the first two path
            // segments are dropped, e.g. "personal/jdoe/Shared/Reports" with import user "jdoe"
            // gives "@URL@/sites/personal/jdoe/Documents/Shared/Reports".
            if (!string.IsNullOrEmpty(siteDetail.UserImportName) &&
                configuration.MigrationPlatformImport == MigrationPlatformImport.OneDrive)
            {
                // With an empty ServerRelativeUrl, importName stays empty in this branch instead
                // of falling back to "/".
                if(!string.IsNullOrEmpty(siteDetail.ServerRelativeUrl))
                    importName = @"@URL@/sites/personal/" + siteDetail.UserImportName + "/Documents/" + string.Join("/", siteDetail.ServerRelativeUrl.Split('/').Skip(2));

            }
            else if (configuration.MigrationPlatformImport == MigrationPlatformImport.OneDrive)
            {
                importName = string.IsNullOrEmpty(siteDetail.ServerRelativeUrl) ? "/" : siteDetail.ServerRelativeUrl;
            }
            else
            {
                importName = siteDetail.Name;
            }
        }
        else if (siteDetail.SiteUrl.Contains(configuration.SharePointOnPremiseMySiteUrlExport + "/") &&
                 configuration.MigrationPlatformImport == MigrationPlatformImport.OneDrive)
        {
            // Reached only for a OneDrive import whose SiteUrl contains the export My Site URL
            // followed by a slash.
            if (string.IsNullOrEmpty(configuration.SharePointOnPremiseMySiteUrlExport))
            {
                importName = string.Join("/", siteDetail.ServerRelativeUrl);
                if (string.IsNullOrEmpty(importName))
                {
                    importName = "/";
                }
            }
            else
            {
                // ServerRelativeUrl is appended right after "Documents/" with no segments dropped,
                // e.g. "Reports" gives "@URL@/sites/personal/jdoe/Documents/Reports".
                importName = @"@URL@/sites/personal/" + siteDetail.UserImportName + "/Documents/" + string.Join("", siteDetail.ServerRelativeUrl);
            }
        }
        else if (configuration.MigrationPlatformImport == MigrationPlatformImport.OneDrive)
        {
            importName = string.IsNullOrEmpty(siteDetail.ServerRelativeUrl) ? "/" : siteDetail.ServerRelativeUrl;
        }
        else
        {
            importName = siteDetail.Name;
        }

        // The import object type is OneDriveUser for OneDrive, MegaUser for cloud storage, and
        // GoogleDriveUser otherwise; export is always OneDriveUser, and each entry gets a new
        // 10-character password.
        siteConfig.Add(new UserConfiguration(configuration)
        {
            ObjectType = (configuration.MigrationPlatformImport == MigrationPlatformImport.OneDrive) ? UserType.OneDriveUser : configuration.IsCloudStorageImport() ? UserType.MegaUser : UserType.GoogleDriveUser,
            ExportObjectType = UserType.OneDriveUser,
            ExportName = siteDetail.SiteUrl,
            GivenName = givenName,
            FamilyName = familyName,
            ImportName = importName,
            ProcessMail = false,
            ProcessCalendar = false,
            ProcessContacts = false,
            ProcessUser = true,
            ProcessDocuments = true,
            ProcessNotes = false,
            ProcessSites = false,
            ProcessTasks = false,
            Password = PasswordGenerator.Generate(10)
        });

        // Interpolating siteDetail calls its ToString, which the site descriptors implement as
        // JSON serialization.
        _logger.Debug($"Team/Site configuration {siteDetail}");
    }


    /// <summary>
    /// An empty or null display name yields the space placeholder for both parts.
    /// </summary>
    private static void GetFirstLastNameFromDisplayName(string displayName, out string firstName, out string lastName)
    {
        if (string.IsNullOrEmpty(displayName))
        {
            firstName = Constants.SPACE_PLACEHOLDER;
            lastName = Constants.SPACE_PLACEHOLDER;
            return;
        }

        // The first space-separated token is the first name; the remaining tokens are joined with
        // no separator, e.g. "Ana de Souza" gives "Ana" and "deSouza".
        string[] names = displayName.Split(' ');

        firstName = names[0];
        //take anything and not the first name as last name
        lastName = string.Join("", names.Where((value, index) => index >= 1)).Trim();

        lastName = string.IsNullOrEmpty(lastName) ? Constants.SPACE_PLACEHOLDER : lastName;
    }
}
