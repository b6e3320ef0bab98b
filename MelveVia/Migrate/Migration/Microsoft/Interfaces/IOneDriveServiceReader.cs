/*
 * Declares the source reader for OneDrive or SharePoint. SetUp receives the IOneDriveConfig, and
 * Config has no setter, so SetUp belongs before any calls that rely on Config. IsGoogle and the
 * migration flags passed to SetUp let one reader serve several source kinds.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using static MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveGroupCollection;
using static MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.OneDriveUserCollection;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces;
#nullable disable

public interface IOneDriveServiceReader
{
    string ServiceTargetUrl { get; }
    IOneDriveConfig Config { get; }
    List<InternalSharePointList> LibraryLists { get; }
    bool IsGoogle { get; }
    void SetUp(bool isSitesMigration, IOneDriveConfig config, bool isEnvironmentScan = false);
    Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
    /// <summary>
    /// This whole-document overload is keyed by UserType, beside the ranged overload above that
    /// takes from and to.
    /// </summary>
    Stream GetOneDriveStream(InternalDocument document, UserType userType, string tempFile);
    /// <summary>
    /// Inside this namespace a bare Microsoft resolves to MelveVia.Migrate.Migration.Microsoft, so
    /// these are the program's own Result types, not Graph ones.
    /// </summary>
    List<Microsoft.Models.SharePoint.OneDriveGroupCollection.Result> GetSiteGroups(string resourceUrl = null);
    List<Microsoft.Models.SharePoint.OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null);
    void ProcessFilesFolders(GetAllLibraryItemsArgs getAllItemsArgs);
    void GetSiteLists();
    /// <summary>
    /// processByPath defaults to false, so the lookup goes by id unless a caller asks for the path.
    /// </summary>
    InternalSharePointItem ProcessItem(GetItemArgs getItemArgs, bool processByPath = false);
}
