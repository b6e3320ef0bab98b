/*
 * Declares a reader for OneDrive and SharePoint that is configured through SetUp and then reads
 * streams, site groups and users, lists, and items.
 */
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Migration.Core;
using static MelveVia.Migrate.Migration.Core.OneDriveGroupCollection;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint;

public interface IOneDriveServiceReader
{
    string ServiceTargetUrl { get; }

    IOneDriveConfig Config { get; }

    List<InternalSharePointList> LibraryLists { get; }

    bool IsGoogle { get; }

    /// <summary>
    /// isEnvironmentScan defaults to false.
    /// </summary>
    void SetUp(bool isSitesMigration, IOneDriveConfig config, bool isEnvironmentScan = false);

    /// <summary>
    /// The range overload: its parameters match IOneDriveRest.GetStream.
    /// </summary>
    Stream GetOneDriveStream(InternalDocument document, long from, long to, string tempFile, int retryCount = 0);
        
    /// <summary>
    /// The UserType overload, with no range and no retryCount.
    /// </summary>
    Stream GetOneDriveStream(InternalDocument document, UserType userType, string tempFile);

    /// <summary>
    /// Result here is the nested type from the static OneDriveGroupCollection import, which is a
    /// different type from the Result returned by GetSiteUsers.
    /// </summary>
    List<Result> GetSiteGroups(string resourceUrl = null);
        
    List<Core.OneDriveSharePoint.OneDriveUserCollection.Result> GetSiteUsers(string resourceUrl = null);

    void ProcessFilesFolders(GetAllLibraryItemsArgs getAllItemsArgs);

    void GetSiteLists();

    /// <summary>
    /// processByPath defaults to false.
    /// </summary>
    InternalSharePointItem ProcessItem(GetItemArgs getItemArgs, bool processByPath = false);
}
