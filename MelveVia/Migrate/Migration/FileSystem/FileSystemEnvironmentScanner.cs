/*
 * Scans one or more local or UNC folder trees per migration item, writing a report row for every
 * folder and for every file that passes the document rules, and adding counts and sizes to shared
 * statistics. Process sets the options and validators, then hands ProcessFileItem to the base item
 * loop. Each item splits its semicolon-separated folder list and walks each root through
 * TraverseFolder, ScanFolder and ScanFileOnFolder. Both folders and files end in
 * ExportCurrentFolder, which tallies NTFS access rights, can ask a per-item permission cache
 * whether the ACL must be reduced, and then saves the row and the statistics.
 */
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Core.Windows;
using MelveVia.Migrate.Migration.FileSystem.Export;
using MelveVia.Migrate.Migration.FileSystem.Interfaces;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using NLog;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.FileSystem;

/// <summary>
/// this class process file system content, check allowed nodes ant build csv string to append into output file using partitions algorithm
/// </summary>
public class FileSystemEnvironmentScanner(
    Configuration configuration,
    IHtmlFileReportWriter htmlReportWriter,
    IDbAccessCreator dbAccessCreator)
: EnvironmentScanner<FileSystemEnvironmentScanUnit, FileSystemEnvironmentScanUnitCsvMapping>(configuration, htmlReportWriter, dbAccessCreator), IEnvironmentScanner
{
    /// <summary>
    /// Kept here as well as in the base class because each item builds a new
    /// FileSystemPermissionCache with it; a null factory fails at construction with
    /// ArgumentNullException.
    /// </summary>
    private readonly IDbAccessCreator _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
    /// <summary>
    /// Created at the start of an item only for the matching import platform with
    /// ReportOnFilePermissions on, then disposed and reset to null in that item's finally block;
    /// while it is null, ExportCurrentFolder skips the ACL transformation analysis.
    /// </summary>
    private IFileSystemPermissionCache? _permissionCache;

    // Logger
    private readonly Logger _logger = LogManager.GetLogger(nameof(FileSystemEnvironmentScanner));

    /// <summary>
    /// Maps the export user name to the directory name of the most recently scanned existing root
    /// for that user, so with two roots the second one overwrites the first.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _foldersNamesCache = new();

    /// <summary>
    /// process file system report 
    /// </summary>
    /// <returns></returns>
    public async Task Process(EnvironmentScanProcessOptions options)
    {
        // Options must be set before InitValidators and the item loop, since ScanFolder and
        // ExportCurrentFolder read it for every folder and file.
        ThrowIf.Argument.IsNull(options, nameof(options));
        Options = options;

        InitValidators();

        // ProcessItems runs on a thread-pool thread and calls ProcessFileItem once per item; the
        // returned task completes when the base loop returns.
        await Task.Run(() => base.ProcessItems(ProcessFileItem));
    }

    #region   Files

    private void ProcessFileItem(ItemToScan item)
    {
        try
        {
            // Statistics are opened per item, keyed by the item key and export type, and saved in
            // the finally block even when scanning throws.
            InitStatisticsDb(item.ItemKey.ToString(), item.ExportType);

            // Initialize Cache if needed for migrations with limited permissions
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport)
                && Options.ReportOnFilePermissions)
            {
                // Pass the stored DB Factory to the cache
                _permissionCache = new FileSystemPermissionCache(_configuration, item.ExportUserName, _dbAccessCreator);
                _logger.Debug("FileSystemPermissionCache initialized for ACL analysis.");
            }

            ScanProcessUserContextBase userContext;

            // Folder may hold several roots separated by semicolons; empty entries are dropped, so
            // "C:\A;;D:\B" yields two roots.
            string[] paths = item.Folder.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

            // One context is shared by all roots of the item, so folder, file, size and permission
            // counts add up over every root.
            userContext = new ScanProcessUserContextBase(item.ExportUserName, item.ImportUserName, item.Folder, item.ImportType);

            foreach (string path in paths)
            {
                // A missing root records an error for the user, and the remaining roots are still
                // scanned.
                if (!Directory.Exists(path))
                {
                    AddError(item.ExportUserName, $"{UiString.DirectoryDoesNotExists}: {path}");

                    continue;
                }

                DirectoryInfo directoryInfo = new(path);

                _foldersNamesCache[item.ExportUserName] = directoryInfo.Name;

                //asigno folders para que cuando procese files, saber que item esta creando
                userContext.FolderToScanPathDeep = ExtractUserFolderPathDeep(directoryInfo.FullName);

                // FolderToScanPathDeep, set just above from the root's full name, is the baseline
                // that ExportCurrentFolder subtracts when it computes each row's depth.
                TraverseFolder(path, item, userContext);
            }

            // An error status set during scanning is kept; otherwise the item becomes Empty when
            // nothing was found and Completed when something was.
            if (userContext.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Error)
            {
                userContext.ScanStatus = userContext.IsZeroItems
                    ?
                    ScanProcessUserContextBase.ScanProcessStatus.Empty
                    :
                    ScanProcessUserContextBase.ScanProcessStatus.Completed;
            }

            // One summary row per item goes to the HTML report after all roots, even when every
            // root was missing.
            _htmlReportWriter.WriteSingleUserFileReportRow(userContext);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, nameof(ProcessFileItem));
            // The exception is logged and recorded against the user; the HTML row above is skipped
            // for this item.
            AddError(item.ExportUserName, $"{nameof(ProcessFileItem)} / exception: {exception.GetFlattenedMessage()}", true);
        }
        finally
        {
            // Dispose cache after user processing complete
            _permissionCache?.Dispose();
            // Resetting to null keeps a disposed cache from being used by the next item's
            // ExportCurrentFolder calls.
            _permissionCache = null;

            // Runs after every item, success or failure, so partial counts are still persisted.
            SaveStatistics();
        }
    }

    private void TraverseFolder(string path, ItemToScan item, ScanProcessUserContextBase userContext)
    {
        try
        {
            // The context total keeps growing over all roots, so the value before this root is
            // needed to compute the delta below.
            var permissionCountBefore = userContext.TotalPermissionCount;

            ScanFolder(path, 0, userContext, true);

            // userContext.TotalPermissionCount adds up across roots, so only the part added by
            // this root is added to the total.
            _statistics.Entity.TotalPermissionCount += userContext.TotalPermissionCount - permissionCountBefore;

            // Limits are checked after each root, against the context's running totals for the
            // item so far.
            CheckMigrationLimits(userContext);
        }
        catch (Exception exception)
        {
            _logger.Error(exception, nameof(TraverseFolder), exception.GetFlattenedMessage());
            // A failure here stops only this root; ProcessFileItem moves on to the next path.
            AddError(item.ExportUserName, $"{nameof(TraverseFolder)}: {path}, exception: {exception.GetFlattenedMessage()}");
        }
    }

    /// <summary>
    /// Depth-first recursive walk that validates and records the folder, exports its files, then
    /// recurses into each subfolder. An exception is logged and recorded against the user; it ends
    /// the walk of this folder and everything beneath it, while its siblings continue.
    /// </summary>
    private void ScanFolder(
        string subPath,
        long parentFolderId,
        ScanProcessUserContextBase userContext,
        bool isRootPath)
    {
        try
        {
            if (!Directory.Exists(subPath))
            {
                AddError(userContext.ExportName, UiString.DirectoryDoesNotExists + ": " + subPath);

                return;
            }

            WindowsFileUtils.EnsureUncAvailability(subPath);

            DirectoryInfo directoryInfo = new(subPath);

            ScanItemValidationResult scanItemValidationResult = new();

            // Item validation runs only for Exchange destinations; otherwise an empty result is
            // passed on to the row.
            if (IsExchangeDestination())
            {
                ReportItemBase reportItemBase = new(EnvironmentScanReportType.File)
                {
                    ExportUserName = userContext.ExportName,
                    ImportUserName = userContext.ImportName,
                    ItemName = directoryInfo.Name,
                    Path = directoryInfo.FullName,
                    RootFolder = userContext.RootFolder!,
                    IsFolder = true,
                    ImportType = userContext.ImportType,
                    MigrateTopFolder = _configuration.DocumentsTopLevelFolder
                };

                scanItemValidationResult = ValidateReportItem(reportItemBase);
            }

            //create folder hash code 
            string folderHash = StringUtil.SHA1(subPath.ToLower().TrimEnd(Path.DirectorySeparatorChar));

            // The hash key is built from the lowercased path without a trailing separator, so
            // "C:\Data\" and "c:\data" give the same key.
            _statistics.AddUniqueFolder(folderHash);

            // Every existing folder is counted here, even when the root branch below writes no row
            // for it.
            userContext.UserFoldersCount++;
            _statistics.Entity.TotalFolderCount++;

            FileSystemSecurity? fileSystemSecurity = null;

            if (Options.ReportOnFilePermissions)
            {
                // A null result from a failed read later means the row carries no ACL data.
                fileSystemSecurity = GetAccessControl(subPath);
            }

            // A drive root such as C:\ has no parent, so its parent name is empty.
            string parentName = directoryInfo.Parent != null
                ?
                directoryInfo.Parent.Name
                :
                string.Empty;

            //check is root and is driver, if isRootPath name should be null 
            if (isRootPath
                &&
                !FileUtils.IsUncPath(directoryInfo.FullName)
                &&
                string.Equals(directoryInfo.FullName, userContext.RootFolder, StringComparison.InvariantCultureIgnoreCase))
            {
                // DriveInfo.Name is the drive root of the path, for example "C:\" for "C:\Data",
                // so the comparison below holds only when the scanned root is itself a drive root,
                // and only then is its row written.
                DriveInfo driveInfo = new(directoryInfo.FullName);

                if (string.Equals(driveInfo.Name, directoryInfo.FullName, StringComparison.InvariantCultureIgnoreCase))
                {
                    ExportCurrentFolder(directoryInfo.Name, true, parentName, directoryInfo.FullName, 0, fileSystemSecurity, userContext, scanItemValidationResult);
                }
            }
            else
            {
                // Non-root folders, UNC roots and roots differing from RootFolder always get a
                // row; the true argument marks the row as a folder.
                ExportCurrentFolder(directoryInfo.Name, true, parentName, directoryInfo.FullName, 0, fileSystemSecurity, userContext, scanItemValidationResult);
            }

            // Files are handled before subfolders; a failure listing them lands in the outer
            // catch, which skips the subfolders too.
            ScanFileOnFolder(subPath, userContext);

            string[] subfolders;

            try
            {
                subfolders = Directory.GetDirectories(subPath);
            }
            catch (UnauthorizedAccessException uae)
            {
                string message = string.Format(UiString.Error_AccessDenied_Directory, subPath);

                _logger.Error(message, uae);

                AddError(userContext.ExportName, message);

                // The folder's files were already scanned, so only its subfolders are skipped.
                return;
            }

            if (subfolders.Any())
            {
                foreach (string subfolder in subfolders)
                {
                    // parentFolderId grows by one per level, for example 0 at the root and 1 for
                    // its children.
                    ScanFolder(subfolder, parentFolderId + 1, userContext, false);
                }
            }
        }
        catch (Exception exception)
        {
            _logger.Error(exception, nameof(ScanFolder) + " : {Message}", exception.GetFlattenedMessage());
            AddError(userContext.ExportName, $"{nameof(ScanFolder)} : {subPath}, exception: {exception.GetFlattenedMessage()}");
        }
    }

    /// <summary>
    /// Lists the direct files of one folder. Every file adds to the total count and size. Only
    /// files passing CheckDocumentRules are counted for the user, hashed and exported as rows; the
    /// rest increment both skipped counters.
    /// </summary>
    private void ScanFileOnFolder(string subPath, ScanProcessUserContextBase userContext)
    {
        DirectoryInfo directoryInfo = new(subPath);

        FileInfo[] fileInfos = directoryInfo.GetFiles();

        foreach (FileInfo fileInfo in fileInfos)
        {
            string fileExtension = StringUtil.GetExtensionSafe(fileInfo.Name);

            // Dates are truncated to the day before the rules see them.
            DocumentFilterModel document = new()
            {
                Created = fileInfo.CreationTime.Date,
                Extension = fileExtension,
                IsFolder = false,
                LastModified = fileInfo.LastWriteTime.Date,
            };

            string mimeType = StringUtil.GetMimeTypeFromExtension(fileExtension);

            document.MessageId = GetMessageId(fileInfo.FullName, userContext.ExportName);
            document.MimeType = mimeType;
            document.Title = fileInfo.Name;
            document.UserId = userContext.ExportName;

            // The result only chooses between the export and skipped branches; the totals just
            // below count the file either way.
            bool toExport = CheckDocumentRules(document);

            //adiciono scaneado 
            _statistics.Entity.TotalFileCount++;
            _statistics.Entity.TotalFileSize += fileInfo.Length;

            if (toExport)
            {
                var scanItemValidationResult = new ScanItemValidationResult();

                if (IsExchangeDestination())
                {
                    ReportItemBase reportItemBase = new(EnvironmentScanReportType.File)
                    {
                        ExportUserName = userContext.ExportName,
                        ImportUserName = userContext.ImportName,
                        ItemName = fileInfo.Name,
                        Path = fileInfo.FullName,
                        RootFolder = userContext.RootFolder!,
                        IsFolder = false,
                        Size = fileInfo.Length,
                        ImportType = userContext.ImportType,
                        MigrateTopFolder = _configuration.DocumentsTopLevelFolder
                    };

                    scanItemValidationResult = ValidateReportItem(reportItemBase);
                }

                userContext.UserFilesCount++;
                //create folder hash code 
                string fileHash = StringUtil.SHA1(fileInfo.FullName.ToLower().TrimEnd(Path.DirectorySeparatorChar));

                // As with folders, the key is the lowercased full path, so the same file reached
                // through two overlapping roots yields one key.
                _statistics.AddUniqueFile(fileHash, fileInfo.Length);

                userContext.TotalFileSize += fileInfo.Length;

                FileSystemSecurity? fileSystemSecurity = null;

                if (Options.ReportOnFilePermissions)
                {
                    fileSystemSecurity = GetAccessControl(fileInfo.FullName);
                }

                // Files use the same row writer as folders, with false marking a file and the
                // containing folder's name as parent.
                ExportCurrentFolder(fileInfo.Name, false, directoryInfo.Name, fileInfo.FullName, fileInfo.Length, fileSystemSecurity, userContext, scanItemValidationResult);
            }
            else
            {
                _statistics.Entity.TotalSkippedFileCount++;
                userContext.TotalSkippedFilesCount++;
            }
        }
    }

    /// <summary>
    /// Returns null instead of throwing, so an unreadable item loses only its permission data; the
    /// failure is logged as a warning.
    /// </summary>
    private FileSecurity? GetAccessControl(string fullName)
    {
        try
        {
            return FileSystemFileUtils.GetAccessControl(fullName);
        }
        catch (Exception)
        {
            //agrego mensaje y posibilidad que no sea no tenga permisos super admin, para que no lo borren.
            _logger.Warn(string.Format(UiString.Error_AccessGetPermissions, fullName));

            //si falla no exporto permisos
            return null;
        }
    }

    //per folder
    private void ExportCurrentFolder(
        string itemName,
        bool isRootPath,
        string? parentName,
        string path,
        long fileSize,
        FileSystemSecurity? fileSystemSecurity,
        ScanProcessUserContextBase userContextBase,
        ScanItemValidationResult scanItemValidationResult)
    {
        // Stays null when there is no security object or the rules cannot be read, which leaves
        // every permission counter at zero.
        AuthorizationRuleCollection? accessRules = null;

        if (fileSystemSecurity is null)
        {
            _logger.Debug(string.Format("No accessControlSecurity object available for export: {0}", itemName));
        }
        else
        {
            try
            {
                // Includes both explicit and inherited rules and translates identities to account
                // names; a failure here is caught below.
                accessRules = fileSystemSecurity.GetAccessRules(true, true, typeof(NTAccount));
            }
            catch (OperationCanceledException)
            {
                // Cancellation still propagates; any other read error is logged and the row is
                // written without ACL data.
                throw;
            }
            catch
            {
                _logger.Debug("Unable to read access control for [{Path}]. Folder will be exported without ACL data.", itemName);
            }
        }

        //add current folder data
        FileSystemEnvironmentScanUnit folder = new(scanItemValidationResult)
        {
            Path = path,

            UserId = userContextBase.ExportName,
            Id = itemName,
            Name = itemName,
            Owner = userContextBase.ExportName,
            Size = fileSize,
            ParentId = parentName,

            MimeType = isRootPath ? string.Empty : ExtractMimeTypeFromPath(itemName),
            IsFolder = isRootPath,
            SourcePlatform = FileContentConst.FileSystemSource,
            PathDepth = ExtractPathDeep(path, isRootPath ? userContextBase.FolderToScanPathDeep : userContextBase.FolderToScanPathDeep + 1),
        };

        //analyze permissions 
        if (Options.ReportOnFilePermissions
            &&
            _configuration.DocumentFileSystemSharingType != DocumentEmailSharingType.None
            &&
            accessRules != null
            &&
            accessRules.Count > 0)
        {
            // For each non-Deny rule, every right whose bits are all present bumps its own counter
            // and the context total. ListDirectory has the same value as ReadData, CreateFiles as
            // WriteData, AppendData as CreateDirectories and ExecuteFile as Traverse, hence the
            // paired counter names. A FullControl rule contains every bit tested here, so it adds
            // 14 to TotalPermissionCount.
            foreach (FileSystemAccessRule iar in accessRules)
            {
                if (iar.AccessControlType== AccessControlType.Deny)
                {
                    continue;
                }

                FileSystemRights rights = iar.FileSystemRights;

                //full  
                if ((rights & FileSystemRights.FullControl) == FileSystemRights.FullControl)
                {
                    folder.FullControl++;
                    userContextBase.TotalPermissionCount++;
                }

                //read only
                if ((rights & FileSystemRights.ListDirectory) == FileSystemRights.ListDirectory)
                {
                    folder.ListFolderReadData++;
                    userContextBase.TotalPermissionCount++;
                }

                //file in folder creation 
                if ((rights & FileSystemRights.CreateFiles) == FileSystemRights.CreateFiles)
                {
                    folder.CreateFilesWriteData++;
                    userContextBase.TotalPermissionCount++;
                }

                //folder in folder creation 
                if ((rights & FileSystemRights.AppendData) == FileSystemRights.AppendData)
                {
                    folder.CreateFoldersAppendData++;
                    userContextBase.TotalPermissionCount++;
                }

                //read attrib
                if ((rights & FileSystemRights.ReadExtendedAttributes) == FileSystemRights.ReadExtendedAttributes)
                {
                    folder.ReadExtendedAttributes++;
                    userContextBase.TotalPermissionCount++;
                }

                //write attrib
                if ((rights & FileSystemRights.WriteExtendedAttributes) == FileSystemRights.WriteExtendedAttributes)
                {
                    folder.WriteExtendedAttributes++;
                    userContextBase.TotalPermissionCount++;
                }

                //enter folder and execute program
                if ((rights & FileSystemRights.ExecuteFile) == FileSystemRights.ExecuteFile)
                {
                    folder.TraverseFolderExecuteFile++;
                    userContextBase.TotalPermissionCount++;
                }

                //delete sun folders and files
                if ((rights & FileSystemRights.DeleteSubdirectoriesAndFiles) == FileSystemRights.DeleteSubdirectoriesAndFiles)
                {
                    folder.DeleteSubdirectoriesAndFiles++;
                    userContextBase.TotalPermissionCount++;
                }

                //read attributes
                if ((rights & FileSystemRights.ReadAttributes) == FileSystemRights.ReadAttributes)
                {
                    folder.ReadAttributes++;
                    userContextBase.TotalPermissionCount++;
                }

                //write attributes
                if ((rights & FileSystemRights.WriteAttributes) == FileSystemRights.WriteAttributes)
                {
                    folder.WriteAttributes++;
                    userContextBase.TotalPermissionCount++;
                }

                //delete folder / files
                if ((rights & FileSystemRights.Delete) == FileSystemRights.Delete)
                {
                    folder.Remove++;
                    userContextBase.TotalPermissionCount++;
                }

                //read permissions
                if ((rights & FileSystemRights.ReadPermissions) == FileSystemRights.ReadPermissions)
                {
                    folder.ReadPermissions++;
                    userContextBase.TotalPermissionCount++;
                }

                //update permissions
                if ((rights & FileSystemRights.ChangePermissions) == FileSystemRights.ChangePermissions)
                {
                    folder.ChangePermissions++;
                    userContextBase.TotalPermissionCount++;
                }

                //take owner ship
                if ((rights & FileSystemRights.TakeOwnership) == FileSystemRights.TakeOwnership)
                {
                    folder.TakeOwnership++;
                    userContextBase.TotalPermissionCount++;
                }
            }

            // FILE SYSTEM ONLY — Google Workspace requires ACL analysis before export
            if (_permissionCache != null)
            {
                // Collect and analyze negative / inherited folders
                HashSet<string> oDataMembers = new(StringComparer.OrdinalIgnoreCase);

                // Keeps the highest role level seen per principal; a Read rule and a Modify rule
                // for the same account leave 2.
                var allowedRolesMap = new Dictionary<string, int>();

                // Unlike the loop above, only Allow rules are considered here.
                foreach (FileSystemAccessRule rule in accessRules!)
                {
                    if (rule.AccessControlType != AccessControlType.Allow)
                    {
                        continue;
                    }

                    string userPrincipal = rule.IdentityReference.Value;
                    oDataMembers.Add(userPrincipal);

                    int currentRoleLevel = GetFileSystemRoleLevel(rule.FileSystemRights);

                    if (!allowedRolesMap.ContainsKey(userPrincipal) || allowedRolesMap[userPrincipal] < currentRoleLevel)
                    {
                        allowedRolesMap[userPrincipal] = currentRoleLevel;
                    }
                }

                // True when the object does not inherit access rules from its parent.
                bool isInheritanceBroken = fileSystemSecurity!.AreAccessRulesProtected;
                // True when any rule names one of the listed accounts exactly, or ends with a
                // backslash followed by one, as in a domain-qualified name.
                bool isPermissionChangedByAdmin = accessRules.Cast<FileSystemAccessRule>().Any(rule => rule.IdentityReference is NTAccount ntAccount &&
                    new[] { "BUILTIN\\Administrators", "BUILTIN\\Administrateurs", "NT AUTHORITY\\SYSTEM", @"EXAMPLEDOMAIN\propietario" }.Any(admin =>
                    string.Equals(ntAccount.Value, admin, StringComparison.OrdinalIgnoreCase)
                    || ntAccount.Value.EndsWith(@"\" + admin, StringComparison.OrdinalIgnoreCase)));

                // Folders go to the role-aware folder analysis and files to the file analysis;
                // both get the allowed principals, their top role levels and the two flags.
                TransformationAnalysis accessAnalysis = isRootPath
                    ? _permissionCache.AnalyzeFolderOnDemandWithRoles(path, oDataMembers.ToList(), allowedRolesMap, isInheritanceBroken, isPermissionChangedByAdmin)
                    : _permissionCache.AnalyzeFileOnDemand(path, oDataMembers.ToList(), allowedRolesMap, isInheritanceBroken, isPermissionChangedByAdmin);

                folder.RequiresLimitedAccess = accessAnalysis.RequiresTransformation;
                folder.LimitedAccessReason = accessAnalysis.Reason;
                // Null member lists count as zero.
                folder.RemovedMembersCount = accessAnalysis.RemovedMembers?.Count ?? 0;
                folder.DowngradedRolesCount = accessAnalysis.DowngradedRoleMembers?.Count ?? 0;

                if (accessAnalysis.RequiresTransformation)
                {
                    List<string> restrictionTypes = [];

                    if (isInheritanceBroken)
                    {
                        restrictionTypes.Add(RestrictionTypes.InheritanceBroken);
                    }

                    if (isPermissionChangedByAdmin)
                    {
                        restrictionTypes.Add(RestrictionTypes.AdminAccess);
                    }

                    if (accessAnalysis.RemovedMembers?.Any() == true)
                    {
                        restrictionTypes.Add($"{accessAnalysis.RemovedMembers.Count} members removed");
                    }

                    if (accessAnalysis.DowngradedRoleMembers?.Any() == true)
                    {
                        restrictionTypes.Add($"{accessAnalysis.DowngradedRoleMembers.Count} members downgraded");
                    }

                    // Labels are joined with the shared splitter; for example, broken inheritance
                    // plus two removed members gives the InheritanceBroken label, the splitter,
                    // then "2 members removed".
                    folder.RestrictionType = string.Join(AppDefaultValues.SplitterEntityMessageErrors, restrictionTypes);
                }

                // Negative ACL statistics are updated for every analysed item, whether or not it
                // needs transformation.
                UpdateNegativeAclStatistics(isRootPath, accessAnalysis.RequiresTransformation,
                                            folder.RemovedMembersCount, folder.DowngradedRolesCount);
            }
        }

        // Every call writes a row and saves statistics, with or without permission data.
        SaveUnitReport(folder);

        _statistics.Save();
    }

    /// <summary>
    /// Collapses NTFS rights into a role level: 3 for full control, change permissions or take
    /// ownership; 2 for Modify or all Write bits; 1 otherwise. For example, ReadAndExecute gives 1
    /// and Modify gives 2.
    /// </summary>
    private int GetFileSystemRoleLevel(FileSystemRights rights)
    {
        // Level 3: Owner / High Control (Includes changing permissions or taking ownership)
        if ((rights & FileSystemRights.FullControl) == FileSystemRights.FullControl ||
            (rights & FileSystemRights.ChangePermissions) == FileSystemRights.ChangePermissions ||
            (rights & FileSystemRights.TakeOwnership) == FileSystemRights.TakeOwnership)
        {

            // Checked first, so a FullControl rule, which also contains Modify, returns 3 rather
            // than 2.
            return 3;
        }

        // Level 2: Editor / Read & Write
        if ((rights & FileSystemRights.Modify) == FileSystemRights.Modify ||
            (rights & FileSystemRights.Write) == FileSystemRights.Write)
        {
            return 2;
        }

        // Level 1: Viewer / Read Only
        return 1;
    }

    /// <summary>
    /// Counts path segments after trimming leading and trailing separators, then subtracts the
    /// baseline. With backslash separators, "C:\Data\Docs\a.txt" has 4 segments, so a baseline of 2
    /// gives 2. A UNC path loses both leading backslashes, so "\\server\share\x" has 3. Empty or
    /// separator-only paths give 0.
    /// </summary>
    protected override int ExtractPathDeep(
        string path,
        int userFolderPathDeep = 0,
        StringSplitOptions splitOptions = StringSplitOptions.None)
    {
        int deep = 0;

        if (!string.IsNullOrEmpty(path))
        {
            path = path
                .TrimStart(Path.DirectorySeparatorChar)
                .TrimEnd(Path.DirectorySeparatorChar);

            if (!string.IsNullOrEmpty(path))
            {
                deep = path
                    .Split(Path.DirectorySeparatorChar)
                    .Length
                    -
                    userFolderPathDeep;
            }
        }

        return deep;
    }

    #endregion

    /// <summary>
    /// Explicit interface implementation that forwards to the base class clean-up.
    /// </summary>
    void IEnvironmentScanner.CleanUp() => base.CleanUp();
}
