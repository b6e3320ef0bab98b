using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.FileSystem;
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation
{
    /// <summary>
    /// Flags folder items whose path, relative to the root folder, comes out as "files", which
    /// clashes with the name of the root folder.
    /// </summary>
    public partial class PathScanItemValidator : AbstractScanItemValidator
    {
        private Configuration config;
        private Regex regex;
        public PathScanItemValidator(Configuration configuration)
        {
            config = configuration;
            // Matches the characters : * ? | < >; it is built here but ValidatePath does not use
            // it.
            regex = new Regex(@"(:|\*|\?|\||\<|\>)");
        }

        public string Path { get; private set; }
        public string PathToValidate { get; private set; } 

        private void ValidatePath(ReportItemBase ri)
        {
            // Only folders are checked, and user domain and user profile export reports never
            // carry paths worth validating.
            if (!ri.IsFolder || ri.ReportType == EnvironmentScanReportType.UserDomains || ri.ReportType == EnvironmentScanReportType.ExportUserProfile)
            {
                return;
            }

            // Both paths are normalised to forward slashes with no leading or trailing separators,
            // so "\a\b\" and "/a/b" compare equal.
            string replacedRootFolder = ri.RootFolder?.Replace(@"\", "/").Trim('/', '\\');
            string replacedPath = ri.Path?.Replace(@"\", "/").Trim('/', '\\');

            // migrate task come with a Unix style root folder and backslash way the path list
            // we need to remove the /backslash say it follow the same root folder lead 
            if (ri.ReportType == EnvironmentScanReportType.MigrateTask)
            {
                if (!string.IsNullOrEmpty(replacedRootFolder) && replacedRootFolder.StartsWith(@"mnt/media"))
                {
                    // Nine is the length of "mnt/media", so "mnt/media/x" becomes "x" and root
                    // folder and path share the same base.
                    replacedRootFolder = replacedRootFolder.Substring(9).TrimStart('/');
                }
                if (!string.IsNullOrEmpty(replacedPath) && replacedPath.StartsWith(@"mnt/media"))
                {
                    replacedPath = replacedPath.Substring(9).TrimStart('/');
                }
            }
            string relativePath = string.Empty;

            // It means the item has no Root Folder, for source Exchange it will happen for mailbox folder structure.
            if (string.IsNullOrWhiteSpace(replacedRootFolder))
            {
                // A null path with no root folder throws here; only a single segment path yields a
                // relative path, and deeper paths stay empty.
                string[] pathSplit = replacedPath.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
                if (pathSplit.Length == 1)
                {
                    relativePath = pathSplit.First();
                }
            }
            // If the length of RaW and PathWO are the same, it means we are probably in the Root Folder, so we need to load only last portion of the paths.
            else if (replacedRootFolder.Trim('/', '\\').Length == replacedPath.Trim('/', '\\').Length)
            {
                string[] pathSplit = replacedPath.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries);
                if (pathSplit.Length > 0)
                {
                    relativePath = pathSplit.Last();
                }
            }
            else if (ri.ReportType == EnvironmentScanReportType.SharePoint)
            {
                // new calculation of item path
                // is not supported for source Exchange.
                int rootFolderLength = 0;
                // With MigrateTopFolder set, the root folder name stays in the relative path;
                // otherwise it is cut off together with its prefix.
                if (!ri.MigrateTopFolder)
                {
                    rootFolderLength = replacedRootFolder.Length;
                }
                int idx = replacedPath.IndexOf(replacedRootFolder);
                // The bound check keeps Substring in range, for example root "a/b" at index 0 in
                // "a/b/c" leaves "c" after the TrimStart.
                if (idx > -1 && idx + rootFolderLength <= replacedPath.Length)
                {
                    relativePath = replacedPath.Substring(idx + rootFolderLength).TrimStart('/');
                }

                string lastSegment = replacedRootFolder.Split(new string[] { @"/" }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
                // A root folder whose own last segment is "files" may legitimately hold a "files"
                // folder, so that case raises no limitation.
                if (string.Compare(relativePath, "files", StringComparison.InvariantCultureIgnoreCase) == 0 && string.Compare(lastSegment.Trim('/', '\\'), "files", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    return;
                }                
            }
            
            // The comparison ignores case, so "Files" and "FILES" are flagged as well.
            if (string.Compare(relativePath, "files", StringComparison.InvariantCultureIgnoreCase) == 0)
            {
                _result.Add(new LimitationData(LimitationState.Naming, WrapLimitationConsiderChildEffects("Path ends with ." + PathToValidate + ". in following the same name of Root Folder.")));
            }            
        }
    }
}
