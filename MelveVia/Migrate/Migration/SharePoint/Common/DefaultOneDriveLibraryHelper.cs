/*
 * Decides whether a SharePoint list is accepted for export by matching its title against a set of
 * library names. The set depends on the user configuration's export and object types and on the
 * import platform. Account, personal and group exports use one of two static name lists. For other
 * exports, a list that passes IsCustomExportList is accepted at once, site exports use the
 * one-name list, and all remaining cases are rejected. The chosen names are copied, the configured
 * default export library name is appended if absent, and the result is true when any name matches
 * the title ignoring case.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Provides methods to set default export libraries in SharePoint migration.
/// </summary>
public class DefaultOneDriveLibraryHelper
{
    private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger(StringDecoder.GetString(556610908));

    /// <summary>
    /// Used by the site-export branch and by the OneDrive-site case of the account branch;
    /// SetDefaultLibrary copies it before appending, so it keeps its single entry.
    /// </summary>
    private static readonly System.Collections.Generic.List<string> ExportLibraries =
    [
        StringDecoder.GetString(556610239)
    ];

    /// <summary>
    /// Chosen for account, personal and group exports unless the object is a site imported to
    /// OneDrive; also copied before use.
    /// </summary>
    private static readonly System.Collections.Generic.List<string> DefaultExportLibraries =
    [
        StringDecoder.GetString(556610239),
        StringDecoder.GetString(556610191)
    ];

    /// <summary>
    /// Sets the default library for export based on the configuration and user settings.
    /// </summary>
    /// <param name="list">The SharePoint list to check.</param>
    /// <param name="configuration">The configuration settings.</param>
    /// <param name="userConfiguration">The user configuration settings.</param>
    /// <returns>True if the library was set successfully; otherwise, false.</returns>
    public static bool SetDefaultLibrary(
        MelveVia.Migrate.Migration.Core.InternalSharePointList list,
        MelveVia.Migrate.Migration.Core.Configuration configuration,
        MelveVia.Migrate.Migration.Core.UserConfiguration userConfiguration)
    {
        System.Collections.Generic.List<string> libraries;
        var result = false;
        libraries = null;

        if (userConfiguration.ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.Account ||
            userConfiguration.ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.Personal ||
            userConfiguration.ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.Group)
        {
            Logger.Debug(StringDecoder.GetString(556610278), list.Title);
            if (userConfiguration.ObjectType == MelveVia.Migrate.Migration.Core.UserType.Site &&
                configuration.MigrationPlatformImport == MelveVia.Migrate.Migration.Core.MigrationPlatformImport.OneDrive)
            {
                Logger.Debug(StringDecoder.GetString(556610264), list.Title);
                libraries = ExportLibraries;
            }
            else
            {
                libraries = DefaultExportLibraries;
            }
        }
        else
        {
            // This check runs before the site check, so a matching list returns true even when its
            // title matches no library name.
            if (IsCustomExportList(list, configuration, userConfiguration))
            {
                Logger.Debug(StringDecoder.GetString(556610069), list.Title);
                return true;
            }

            if (userConfiguration.ExportObjectType == MelveVia.Migrate.Migration.Core.UserType.Site)
            {
                Logger.Debug(StringDecoder.GetString(556610124), list.Title);
                libraries = ExportLibraries;
            }
            else
            {
                Logger.Debug(StringDecoder.GetString(556610437), list.Title);
            }
        }

        // Null is reached only on the path that is neither account, personal, group nor site
        // export, so such lists are rejected.
        if (libraries == null)
        {
            return result;
        }

        // Copying keeps the static lists unchanged when the default name is appended; without it
        // each call would grow the shared list.
        libraries = new System.Collections.Generic.List<string>(libraries);

        var added = false;

        // Contains is case-sensitive, so a default name differing only in case from an entry is
        // still appended; the title comparison below ignores case, so either entry can match.
        if (!libraries.Contains(configuration.SharePointDefaultDocumentLibraryNameExport))
        {
            libraries.Add(configuration.SharePointDefaultDocumentLibraryNameExport);
        }

        foreach (var library in libraries)
        {
            Logger.Debug(StringDecoder.GetString(556610558), library, list.Title,
                added);
            // After the first match sets added, later matching entries are skipped. Example: names
            // [A, Docs] with title "docs" match on the second entry and return true.
            if (!library.Equals(list.Title, System.StringComparison.InvariantCultureIgnoreCase) || added)
            {
                continue;
            }

            Logger.Debug(StringDecoder.GetString(556610421), library,
                list.Title);
            result = true;
            added = true;
        }

        return result;
    }

    private static bool IsCustomExportList(MelveVia.Migrate.Migration.Core.InternalSharePointList list,
        MelveVia.Migrate.Migration.Core.Configuration configuration,
        MelveVia.Migrate.Migration.Core.UserConfiguration userConfiguration)
    {
        // All three conditions must hold: a OneDrive import, a site object type and a list base
        // template of 700.
        return configuration.MigrationPlatformImport ==
               MelveVia.Migrate.Migration.Core.MigrationPlatformImport.OneDrive &&
               userConfiguration.ObjectType == MelveVia.Migrate.Migration.Core.UserType.Site &&
               list.BaseTemplate == 700;
    }
}
