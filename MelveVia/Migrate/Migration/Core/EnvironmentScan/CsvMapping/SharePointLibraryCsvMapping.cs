/*
 * Maps SharePointUserLibraryReport to CSV through CsvHelper, giving each of its thirteen
 * properties an underscore-style header and a fixed position from 0 to 12.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class SharePointLibraryCsvMapping : ClassMap<SharePointUserLibraryReport>
{
    public SharePointLibraryCsvMapping()
    {
        // Positions here are literals rather than a counter, so adding a column in the middle
        // means shifting every later Index by hand to keep the order without gaps or clashes.
        Map(m => m.UserName).Name("User").Index(0);
        Map(m => m.Id).Name("ID").Index(1);
        Map(m => m.LibraryName).Name("Name").Index(2);
        Map(m => m.Created).Name("Created_Date").Index(3);
        Map(m => m.Modified).Name("Modified_Date").Index(4);
        Map(m => m.VersioningEnabled).Name("Versioning_Enabled").Index(5);
        Map(m => m.TotalCheckedOutFiles).Name("Checked_Out_Files_Count").Index(6);
        Map(m => m.TotalFileCount).Name("File_Count").Index(7);
        Map(m => m.TotalFileSize).Name("File_Size").Index(8);
        Map(m => m.TotalFolderCount).Name("Folders_Count").Index(9);
        Map(m => m.TotalPermissionCount).Name("Item_Level_Permissions_Count").Index(10);
        Map(m => m.TotalExternalPermissionCount).Name("External_Share_Permissions_Count").Index(11);
        Map(m => m.TotalSiteCollectionAdministrators).Name("Site_Collection_Admin_Count").Index(12);
    }
}
