/*
 * Scans one Dropbox user or team before a migration: it walks the folder tree, writes one report
 * row per accepted folder and per unique file, and builds up statistics. Process hands the item to
 * ProcessSingleUserEntry on a worker task. That method opens the statistics store, works out the
 * user type, may build a permission cache, and sets up a service reader. It then checks the entry
 * folder and recurses through pages and subfolders. Files go to ProcessEntryFiles and
 * ProcessEntryFile. The fields _isTeamFolder and _permissionCache, the Options object and the base
 * class _statistics are shared by every step of one scan; the two small context classes carry the
 * reader, folder, cursor and parent id between calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NLog;
using MelveVia.Grpc.Common.Models;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Export;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListFolder;
using static MelveVia.Migrate.Migration.Dropbox.Models.V2.DropboxListMembers;
using MelveVia.Migrate.Migration.Dropbox.Services;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using ListFolderArg = Dropbox.Api.Files.ListFolderArg;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    public partial class DropboxEnvironmentScanner : EnvironmentScanner<DropboxEnvironmentScanUnit, DropboxEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
    {
        private readonly Logger _logger = LogManager.GetLogger(StringPool.Lookup(-991632706));

        /// <summary>
        /// Creates the reader used for the whole scan; it gets the same init arguments that are
        /// later passed to SetUp.
        /// </summary>
        private readonly IDropboxServiceFactory _dropboxServiceFactory;
        private readonly IRepositoryFactory _repositoryFactory;
        private readonly IDbAccessCreator _dbAccessCreator;
        /// <summary>
        /// Set from the parsed user type at the start of each scan; when true, each entry folder
        /// and child folder reached adds one to the team folder count.
        /// </summary>
        private bool _isTeamFolder;
        /// <summary>
        /// Non-null only between its creation in ProcessSingleUserEntry and that method's finally
        /// block; while it is null, no limited-access analysis is done and role seeding is skipped.
        /// </summary>
        private IDropboxPermissionCache _permissionCache;

        /// <summary>
        /// The configuration, report writer and db access creator go to the base class; the
        /// factory, repository factory and db access creator are also kept here, and a null for any
        /// of the last three throws before the scanner can be used.
        /// </summary>
        public DropboxEnvironmentScanner(MelveVia.Migrate.Migration.Core.Configuration configuration, IDropboxServiceFactory dropboxServiceFactory, Core.EnvironmentScan.Report.IHtmlFileReportWriter htmlReportWriter, IDbAccessCreator dbAccessCreator, IRepositoryFactory repositoryFactory) : base(configuration, htmlReportWriter, dbAccessCreator)
        {
            ThrowIf.Argument.IsNull(configuration, StringPool.Lookup(-991632802));
            
            ThrowIf.Argument.IsNull(dropboxServiceFactory, StringPool.Lookup(-991632822));
            _dropboxServiceFactory = dropboxServiceFactory;
            _repositoryFactory = repositoryFactory ?? throw new ArgumentNullException(StringPool.Lookup(-991632786));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(StringPool.Lookup(-991632875));

            // The external shared link validator is added only when the import target is Exchange.
            if (configuration.MigrationPlatformImport == MigrationPlatformImport.Exchange)
            {
                _exchangeScanItemValidators.Add(new DropboxExtenalSharedLinkValidator());
            }
        }

        /// <summary>
        /// The options are cast through object, so an options object of any other type throws
        /// InvalidCastException here, while a null passes the cast and is rejected by the null
        /// check in the overload it calls.
        /// </summary>
        public async Task Process(BaseScanEnvironmentOptions options)
        {
            await Process((EnvironmentScanProcessOptions)(object)options);
        }

        /// <summary>
        /// Options must be stored before the scan starts because the walk reads
        /// ReportOnFilePermissions from it at every level; when ItemToScan is null nothing is
        /// scanned and the task completes at once.
        /// </summary>
        public async Task Process(EnvironmentScanProcessOptions options)
        {
            ThrowIf.Argument.IsNull(options, StringPool.Lookup(-991632756));
            Options = options;
            if (options.ItemToScan != null)
            {
                // The synchronous scan runs on a thread pool thread; cancellation thrown inside is
                // rethrown and faults the awaited task, while other failures in the scan body are
                // logged inside.
                await Task.Run(() => ProcessSingleUserEntry(options.ItemToScan));
            }
        }

        /// <summary>
        /// Scans a single item from start to finish. Statistics are opened before anything can
        /// fail, so the finally block always has a store to save to. Cancellation is rethrown at
        /// both levels, while other errors are handled without reaching the caller.
        /// </summary>
        void ProcessSingleUserEntry(ItemToScan item)
        {
            try
            {
                _logger.Debug(StringPool.Lookup(-991632872));
                // Statistics are keyed by the item key as a string together with the export type,
                // and this happens before the type is parsed so that a bad type still leaves saved
                // statistics.
                InitStatisticsDb(item.ItemKey.ToString(), item.ExportType);
                _logger.Debug(StringPool.Lookup(-991632837), item.ExportUserName, item.Folder);
                
                // The export type must name a UserType value exactly; anything else stops this
                // user's scan with an error that is logged, not thrown.
                if (!Enum.TryParse<UserType>(item.ExportType, out UserType platformType))
                {
                    throw new EnvironmentException(item.ExportType + StringPool.Lookup(-991632503));
                }

                // Only the Team value switches on team folder counting; every other parsed type
                // counts as a user scan.
                _isTeamFolder = platformType == UserType.Team;

                // The permission cache is built only when the target is a Google import and
                // permission reporting is requested; everything that uses it checks for null.
                if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport) && Options.ReportOnFilePermissions)
                {
                    // The cache is made for the export user and gets its own db access creator; it
                    // is disposed in the finally block below.
                    _permissionCache = new DropboxPermissionCache(_configuration, item.ExportUserName, _dbAccessCreator);
                    _logger.Debug(StringPool.Lookup(-991632475));
                }

                // The same argument object is used both to create the reader and to set it up, so
                // the user name and platform type match in both calls.
                var args = new DropboxServiceInitArgs(_configuration, item.ExportUserName, _repositoryFactory, platformType, null);
                var dropboxServiceReader = _dropboxServiceFactory.CreateServiceReader(args);
                try
                {
                    _logger.Debug(StringPool.Lookup(-991632616), item.ExportUserName);
                    // SetUp has to finish before any metadata or listing call is made through the
                    // reader, including the role seeding below.
                    dropboxServiceReader.SetUp(args);
                    // Roles are seeded from team members only for team scans with a cache, before
                    // any folder is read, so the cache can judge member roles during the scan.
                    if (_isTeamFolder && _permissionCache != null)
                    {
                        SeedRoleCacheFromTeamMembers(dropboxServiceReader);
                    }
                    EnvironmentScanUserFolderEntry(dropboxServiceReader, item);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is passed up unchanged so the caller sees it; the finally block
                    // still disposes the cache and saves statistics.
                    throw;
                }
                catch (Exception ex)
                {
                    // Errors from reader setup, role seeding or the folder walk go to
                    // HandleGlobalException together with the item, so they do not reach the outer
                    // catch.
                    HandleGlobalException(ex, item, true);
                }

            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Reached by failures before the reader exists, such as statistics setup, an
                // unknown export type or cache creation; they are logged only.
                _logger.Error(ex, StringPool.Lookup(-991633191));
            }
            finally
            {
                // The cache is disposed and cleared whatever the outcome, so a later scan on this
                // instance starts without one; statistics are saved even when the scan failed.
                _permissionCache?.Dispose();
                _permissionCache = null;
                SaveStatistics();
            }
        }

        /// <summary>
        /// Builds the user's report context, normalises the requested folder, scans the entry
        /// folder and then its contents, and finally writes the per-user summary row.
        /// </summary>
        private void EnvironmentScanUserFolderEntry(IDropboxServiceReader dropboxServiceReader, ItemToScan item)
        {
            // The user context is built from the folder exactly as given, before the prefix below
            // is added.
            var scanUserContext = new ScanProcessUserContextBase( item.ExportUserName, item.Folder ,string.Empty,item.ImportType);
            // A null or empty folder becomes an empty string, which later means the account root.
            // A folder without the leading prefix gets it added, so input given with or without
            // the prefix ends up in the same form.
            item.Folder = string.IsNullOrEmpty(item.Folder) ? string.Empty : item.Folder.StartsWith(StringPool.Lookup(-991627182)) ? item.Folder : StringPool.Lookup(-991627182) + item.Folder;
            // After the previous line, a non-empty folder already starts with the prefix and is
            // copied unchanged; an empty folder gets a separate pooled label for display in the
            // report.
            scanUserContext.RootFolder = string.IsNullOrEmpty(item.Folder) ? StringPool.Lookup(-991631859) : item.Folder.StartsWith(StringPool.Lookup(-991627182)) ? item.Folder : StringPool.Lookup(-991627182) + item.Folder;

            // Holds the state for the first listing; the cursor starts empty so the first call
            // starts a new listing, and the folder path is replaced by the folder id once the
            // entry folder is read.
            var context = new FolderScanContext();
            context.SetReader(dropboxServiceReader);
            context.SetFolderPath(item.Folder);
            context.SetUserContext(scanUserContext);
            context.SetCursor(string.Empty);
            context.SetItemToScan(item);

            // The entry folder is checked and reported first; when it fails the ownership check or
            // its metadata cannot be read, the recursive listing is skipped entirely but the
            // summary row for the user is still written.
            var isValidEntryFolder = EnvironmentScanFolderEntry(context);
            if (isValidEntryFolder)
                EnvironmentScanUserFolderEntryRecursive(context, null);

            CheckMigrationLimits(scanUserContext);
            // A Stopped status set by the limit check is kept; otherwise a scan that found no
            // items is reported as a warning rather than a success.
            if (scanUserContext.ScanStatus != ScanProcessUserContextBase.ScanProcessStatus.Stopped)
                scanUserContext.ScanStatus = scanUserContext.IsZeroItems ? ScanProcessUserContextBase.ScanProcessStatus.Warning : ScanProcessUserContextBase.ScanProcessStatus.Success;
            // Exactly one summary row is written per scanned item, after all folders and files
            // have been counted into the user context.
            _htmlReportWriter.WriteSingleUserFileReportRow(scanUserContext);
        }

        /// <summary>
        /// Returns true when the walk should go on. With no folder requested it returns true at
        /// once and reports nothing, so the listing starts at the account root. A requested folder
        /// is read, checked for ownership and reported as the root row. An ownership failure or any
        /// error returns false.
        /// </summary>
        private bool EnvironmentScanFolderEntry(FolderScanContext context)
        {
            bool toContinue = true;
            ListFolderEntry entry = null;
            if (!string.IsNullOrEmpty(context.GetItemToScan().Folder))
            {
                try
                {
                    _logger.Debug(StringPool.Lookup(-991631824), context.GetItemToScan().Folder);
                    // The folder metadata is read by its normalised path; the users, groups,
                    // invitees and sharing info it returns feed the ownership check, the
                    // external-sharing test and the permission counts.
                    entry = context.GetReader().GetMetadata(context.GetItemToScan().Folder, true, true);
                    _logger.Debug(StringPool.Lookup(-991631412), context.GetItemToScan().Folder, entry.Users?.Count ?? 0,
                        entry.Users != null
                            ? string.Join(StringPool.Lookup(-991627609), entry.Users.Select(user => (user.User.MemberEmail ?? user.User.TeamMemberId) + StringPool.Lookup(-991632764) + user.AccessType.Tag))
                            : StringPool.Lookup(-991631440));
                    // For a shared folder, its own shared folder metadata is loaded and its id
                    // becomes the context parent id. For a folder inside a shared folder, the
                    // parent's metadata is loaded but the context parent id stays unset.
                    DropboxFolderMetadata parentFolder = null;
                    if (entry.SharingInfo != null)
                    {
                        if (!string.IsNullOrEmpty(entry.SharingInfo.SharedFolderId))
                        {
                            parentFolder = context.GetReader().GetFolderMetadata(entry.SharingInfo.SharedFolderId);
                            context.SetParentFolderId(entry.SharingInfo.SharedFolderId);
                        }
                        else if(!string.IsNullOrEmpty(entry.SharingInfo.ParentSharedFolderId))
                        {
                            parentFolder = context.GetReader().GetFolderMetadata(entry.SharingInfo.ParentSharedFolderId);
                        }

                    }

                    // A folder with no sharing info skips the ownership check; otherwise the check
                    // gets the entry, the loaded shared folder metadata and the current team
                    // member id from the reader's profile.
                    if (entry.SharingInfo == null || SharedFolderOwnerCheck(new DropboxEnvironmentScanFolderItem() { Entry = entry, Metadata = parentFolder }, (context.GetReader().UserTeamMemberProfile.Profile as global::Dropbox.Api.Team.MemberProfile).TeamMemberId, context.GetReader()))
                    {
                        if (_isTeamFolder)
                        {
                            _statistics.Entity.TeamFoldersCount++;
                        }
                        var sharedExternally = IsFolderSharingExternally(entry);
                        var validation = IsFolderValidForExchange(context.GetItemToScan(), entry, true, sharedExternally);
                        // The depth of this folder's lowercase path becomes the base depth, and
                        // the PathDepth of every row reported below it is measured against it.
                        context.GetUserContext().FolderToScanPathDeep = ExtractUserFolderPathDeep(entry.PathLower);
                        // From here the listing uses the folder id rather than the path string,
                        // and the same id becomes the root id that files on its first level point
                        // to.
                        context.SetFolderPath(entry.Id);
                        // The entry folder's parent is its own shared folder id when it has one,
                        // otherwise its own id, so the root row points at itself.
                        entry.ParentFolderId = !string.IsNullOrEmpty(context.GetParentFolderId()) ? context.GetParentFolderId() : entry.Id;
                        var unit = new DropboxEnvironmentScanUnit(validation)
                        {

                            UserId = context.GetItemToScan().ExportUserName,
                            Id = entry.Id,
                            Name = entry.Name,
                            Owner = string.IsNullOrEmpty(context.GetItemToScan().ExportUserName) ? string.Empty : context.GetItemToScan().ExportUserName,
                            Size = entry.Size ?? 0,
                            ParentId = !string.IsNullOrEmpty(context.GetParentFolderId()) ? context.GetParentFolderId() : entry.ParentFolderId,
                            Path = string.IsNullOrEmpty(entry.PathLower) ? string.Empty : entry.PathLower,
                            MimeType = string.Empty,
                            IsFolder = true,
                            SourcePlatform = StringPool.Lookup(-991631449),
                            SharedExternally = sharedExternally,
                            PathDepth = ExtractPathDeep(context.GetItemToScan().Folder, context.GetUserContext().FolderToScanPathDeep, StringSplitOptions.RemoveEmptyEntries),
                            DateCreated = entry.ServerModified ?? DateTimeUtility.EpochTime,
                            DateModified = entry.ClientModified ?? DateTimeUtility.EpochTime,
                        };
                        // The entry folder counts toward the user's folder total just like any
                        // subfolder that passes the check.
                        context.GetUserContext().UserFoldersCount++;
                        if (Options.ReportOnFilePermissions)
                        {
                            ReportEnvironmentFolderSharingForUser(unit, entry, context.GetUserContext());
                        }
                        SaveUnitReport(unit);
                        // Statistics are saved right after the root row, so a failure later in the
                        // walk still leaves the entry folder counted.
                        _statistics.Save();
                    }
                    else
                    {
                        _logger.Debug(StringPool.Lookup(-991631447), entry.Id);
                        // Setting false stops EnvironmentScanUserFolderEntry from listing the
                        // folder's contents; the user summary row is still written.
                        toContinue = false;
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, StringPool.Lookup(-991631509), context?.GetItemToScan()?.Folder);
                    // The error is recorded against the user's export name with the folder path,
                    // and returning false skips the walk below this folder.
                    AddError(context.GetUserContext().ExportName, StringPool.Lookup(-991632171) + context?.GetItemToScan()?.Folder + StringPool.Lookup(-991628464), true);
                    toContinue = false;
                }

            }
            return toContinue;
        }

        /// <summary>
        /// Lists one page of a folder, reports its files, recurses into each child folder that
        /// passes the ownership check, and then fetches the next page by calling itself with the
        /// updated cursor. The users argument is the shared user list of the folder being listed;
        /// the root listing and continuation pages get null.
        /// </summary>
        private void EnvironmentScanUserFolderEntryRecursive(FolderScanContext context, List<UserDetail> users)
        {
            // An empty folder path means the listing is for the account root, which is not counted
            // as a folder in the statistics.
            var folderUser = string.IsNullOrEmpty(context.GetFolderPath());
            DropboxEnvironmentScanResults result;
            try
            {
                _logger.Debug(StringPool.Lookup(-991632156), folderUser ? StringPool.Lookup(-991631859) : context.GetFolderPath());
                try
                {
                    // Page size comes from configuration; the listing continues from the stored
                    // cursor when one is set, and an empty cursor starts a new listing.
                    var arg = new ListFolderArg(context.GetFolderPath(), false, true, false, true, false, (uint)_configuration.DropboxMaximumResultsPerRequestExport, null, null, true, false);
                    // The reader returns one page with separate file and folder lists, a HasMore
                    // flag and a cursor; permission details are requested only when permission
                    // reporting is on.
                    result = context.GetReader().EnvironmentScan(arg, Options.ReportOnFilePermissions, context.GetCursor());
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, StringPool.Lookup(-991632242), context.GetFolderPath());
                    AddError(context.GetUserContext().ExportName, StringPool.Lookup(-991632314) + context.GetFolderPath() + StringPool.Lookup(-991628464), false);
                    // A listing failure is recorded against the user and ends this folder's
                    // processing; the outer finally still saves statistics.
                    return;
                }

                // A folder is counted only on its last page (no more results), so a folder listed
                // over several pages is counted once, not once per page.
                if (result == null || !result.HasMore)
                {
                    if (!folderUser)
                    {
                        _statistics.Entity.TotalFolderCount++;
                        // Folders inside a shared folder are keyed by the shared folder id, so the
                        // same shared folder reached from different places is counted once as
                        // unique.
                        var uniqueFolderKey = string.IsNullOrEmpty(context.GetParentFolderId()) ? context.GetFolderPath() : context.GetParentFolderId();
                        _statistics.AddUniqueFolder(uniqueFolderKey);
                    }
                }

                // A null page is still counted as a finished folder above before returning, since
                // null passes the last-page test.
                if (result == null)
                {
                    _logger.Trace(StringPool.Lookup(-991632273), context.GetFolderPath());
                    return;
                }

                if (result.Files == null || !result.Files.Any())
                {
                    _logger.Trace(StringPool.Lookup(-991632327), context.GetFolderPath());
                }
                else
                {
                    // A batch is built per page, so files on every page share this folder's
                    // reader, user context, parent id and root id.
                    var batch = new FileBatchContext();
                    batch.SetReader(context.GetReader());
                    batch.SetEntries(result.Files);
                    batch.SetUserContext(context.GetUserContext());
                    // The current member's team member id is read from the reader profile for each
                    // page and given to SharedFileCheck for every file in the batch.
                    batch.SetTeamMemberId((context.GetReader().UserTeamMemberProfile.Profile as global::Dropbox.Api.Team.MemberProfile).TeamMemberId);
                    batch.SetParentFolderId(context.GetParentFolderId());
                    batch.SetItemToScan(context.GetItemToScan());
                    batch.SetRootFolderId(context.GetFolderPath());

                    _logger.Trace(StringPool.Lookup(-991631883), context.GetFolderPath());
                    // The users passed to this call, the parent folder's shared users, are handed
                    // on as the fallback list for files that list no users of their own.
                    ProcessEntryFiles(batch, users);
                }

                // Each child folder is handled in its own try block so one failing subfolder is
                // logged and skipped without stopping its siblings; statistics are saved after
                // every child.
                foreach (var folder in result.Folders)
                {
                    try
                    {
                        _logger.Trace(StringPool.Lookup(-991632000), folder.Entry.Id);
                        // Stays empty for a child that is not itself a shared folder, so its own
                        // files and subfolders fall back to the child's id as their parent.
                        var sharedFolderId = string.Empty;
                        if (folder.Entry.SharingInfo != null && !string.IsNullOrEmpty(folder.Entry.SharingInfo.SharedFolderId))
                        {
                            sharedFolderId = folder.Entry.SharingInfo.SharedFolderId;
                        }
                        if (_isTeamFolder)
                        {
                            // Team folder counting is per child listed here, before the ownership
                            // check, so it counts folders that are later skipped too.
                            _statistics.Entity.TeamFoldersCount++;
                        }
                        var childContext = new FolderScanContext();
                        childContext.SetCursor(string.Empty);
                        childContext.SetReader(context.GetReader());
                        childContext.SetFolderPath(folder.Entry.Id);
                        // The child context keeps the shared folder id, if any, so files and
                        // folders below it report that shared folder as their parent instead of
                        // the listed folder.
                        childContext.SetParentFolderId(sharedFolderId);
                        childContext.SetUserContext(context.GetUserContext());
                        childContext.SetItemToScan(context.GetItemToScan());
                        // The entry's parent id is set before the ownership check and before
                        // reporting, so the permission cache sees the same parent as the report
                        // row.
                        folder.Entry.ParentFolderId = !string.IsNullOrEmpty(sharedFolderId) ? sharedFolderId : context.GetFolderPath();
                        // Folders that fail the ownership check are neither reported nor descended
                        // into, so content shared with the user by someone else is left out of
                        // this user's scan.
                        if (SharedFolderOwnerCheck(folder, (context.GetReader().UserTeamMemberProfile.Profile as global::Dropbox.Api.Team.MemberProfile).TeamMemberId, context.GetReader()))
                        {
                            var sharedExternally = IsFolderSharingExternally(folder.Entry);
                            var validation = IsFolderValidForExchange(context.GetItemToScan(), folder.Entry, true, sharedExternally);
                            // The team flags come from the reader rather than from _isTeamFolder,
                            // and the depth is measured from this child's own lowercase path.
                            var unit = new DropboxEnvironmentScanUnit(validation)
                            {
                                UserId = context.GetItemToScan().ExportUserName,
                                Id = folder.Entry.Id,
                                Name = folder.Entry.Name,
                                Owner = string.IsNullOrEmpty(context.GetItemToScan().ExportUserName) ? string.Empty : context.GetItemToScan().ExportUserName,
                                Size = folder.Entry.Size ?? 0,
                                ParentId = !string.IsNullOrEmpty(sharedFolderId) ? sharedFolderId : context.GetFolderPath(),
                                Path = string.IsNullOrEmpty(folder.Entry.PathLower) ? string.Empty : folder.Entry.PathLower,
                                MimeType = string.Empty,
                                IsFolder = true,
                                SourcePlatform = StringPool.Lookup(-991631449),
                                SharedExternally = sharedExternally,
                                IsTeamFolder = context.GetReader().IsTeam,
                                InsideTeamFolder = context.GetReader().IsTeam,
                                PathDepth = ExtractPathDeep(folder.Entry.PathLower, context.GetUserContext().FolderToScanPathDeep, StringSplitOptions.RemoveEmptyEntries),
                                DateCreated = folder.Entry.ServerModified ?? DateTimeUtility.EpochTime,
                                DateModified = folder.Entry.ClientModified ?? DateTimeUtility.EpochTime,
                                 
                            };
                            // Only folders that pass the ownership check count toward the user's
                            // folder total; skipped ones appear only in the debug log.
                            context.GetUserContext().UserFoldersCount++;
                            if (Options.ReportOnFilePermissions)
                            {
                                ReportEnvironmentFolderSharingForUser(unit, folder.Entry, context.GetUserContext());
                            }
                            SaveUnitReport(unit);

                            // The child's shared users are passed down so files listed without
                            // their own user list can still be checked against the folder's
                            // members.
                            EnvironmentScanUserFolderEntryRecursive(childContext, folder.Entry.Users);
                        }
                        else
                        {
                            _logger.Debug(StringPool.Lookup(-991632046), folder.Entry.Id);
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        throw;
                    }
                    catch (Exception ex)
                    {
                        // A failing child is logged by its id but, unlike a listing failure, is
                        // not added to the user's error list.
                        _logger.Error(ex, StringPool.Lookup(-991632098), folder.Entry.Id);
                    }
                    finally {
                        // Saving after every child, success or failure, keeps the stored counts
                        // current even if a later sibling throws.
                        _statistics.Save();
                    }
                }

                // When the listing has more pages, the same context is reused with the new cursor,
                // so paging is done by recursion; a very long folder adds one call depth per page.
                if (result.HasMore)
                {
                    context.SetCursor(result.Cursor);
                    EnvironmentScanUserFolderEntryRecursive(context, null);
                }
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure while handling this page, such as a null folder list, ends the
                // page and any later pages; it is logged with the folder path or the root label.
                _logger.Error(ex, StringPool.Lookup(-991630627), folderUser ? StringPool.Lookup(-991631859) : context.GetFolderPath());
            }
            finally
            {
                _statistics.Save();
            }
        }

        /// <summary>
        /// Used for both files and folders through the isFolder flag. When the destination is not
        /// Exchange it returns a new, unfilled result without running any validator. Otherwise the
        /// entry is turned into a report item and passed to ValidateReportItem.
        /// </summary>
        private ScanItemValidationResult IsFolderValidForExchange(ItemToScan item, ListFolderEntry folderEntry, bool isFolder, bool externalSharing)
        {
            var validation = new ScanItemValidationResult();
            if (IsExchangeDestination())
            {
                var reportItem = new DropboxReportItem
                {
                    ExportUserName = item.ExportUserName,
                    ImportUserName = item.ImportUserName,
                    ItemName = folderEntry.Name,
                    Path = folderEntry.PathLower,
                    RootFolder = item.Folder == null ? string.Empty : item.Folder,
                    Size = folderEntry.Size ?? 0,
                    Created = folderEntry.ServerModified ?? DateTimeUtility.EpochTime,
                    Updated = folderEntry.ClientModified ?? DateTimeUtility.EpochTime,
                    IsFolder = isFolder,
                    ImportType = item.ImportType,
                    AllUsersFromSameTeam = !externalSharing
                };
                // The validators run here include the external shared link validator added in the
                // constructor for Exchange imports.
                validation = ValidateReportItem(reportItem);
            }
            return validation;
        }

        /// <summary>
        /// Sharing counts as external when there is any invitee, any user not on the same team, or
        /// any group not on the same team; entries with no sharing lists are not external.
        /// </summary>
        private bool IsFolderSharingExternally(ListFolderEntry entry)
        {
            var externalSharing = entry.Invitees != null && entry.Invitees.Count > 0;
            if (!externalSharing && entry.Users != null && entry.Users.Count > 0)
            {
                // Only an explicit false marks a user as external; entries with a null User are
                // skipped rather than counted.
                externalSharing = entry.Users.Any(detail => detail.User != null && detail.User.SameTeam == false);
            }
            if (!externalSharing && entry.Groups != null && entry.Groups.Count > 0)
            {
                // Groups are checked only when users found nothing external; a null Group entry is
                // skipped.
                externalSharing = entry.Groups.Any(detail => detail.Group != null && detail.Group.SameTeam == false);
            }
            return externalSharing;
        }

        /// <summary>
        /// Team scans skip the ownership check entirely. For a user scan an unshared folder always
        /// passes; with permission reporting on, ownership is read from the listed users, otherwise
        /// the reader is asked using the shared folder id, or the parent's when the folder has
        /// none.
        /// </summary>
        private bool SharedFolderOwnerCheck(DropboxEnvironmentScanFolderItem folder, string currentMemberId, IDropboxServiceReader dropboxServiceReader)
        {
            if (dropboxServiceReader.IsTeam)
            {
                return true;
            }
            var isOwner = false;
            // With no sharing info the folder is treated as the user's own, whatever the
            // permission reporting setting.
            if (folder.Entry.SharingInfo == null)
            {
                isOwner = true;
            }
            else if (folder.Entry.Users != null && Options.ReportOnFilePermissions)
            {
                // Worked case: with sharing info present, permission reporting on and Users null,
                // neither branch below applies, so the result stays false and the folder is
                // skipped.
                isOwner = SharedFolderSharingCheck(folder.Entry.Users, currentMemberId);
            }
            else if (!Options.ReportOnFilePermissions && folder.Entry.SharingInfo != null)
            {
                // If neither id is set, the reader is asked with an empty string as the shared
                // folder id.
                string sharedFolderId = string.Empty;
                if (folder.Entry.SharingInfo.SharedFolderId != null)
                    sharedFolderId = folder.Entry.SharingInfo.SharedFolderId;
                else if (folder.Entry.SharingInfo.ParentSharedFolderId != null)
                    sharedFolderId = folder.Entry.SharingInfo.ParentSharedFolderId;
                // The reader decides ownership from the shared folder id, the member id and the
                // entry itself; its rules are not in this class.
                isOwner = dropboxServiceReader.IsSharedFolderOwner(sharedFolderId, currentMemberId, folder.Entry);
            }
            return isOwner;
        }

        /// <summary>
        /// The result of these checks is not used here; they run only for what the reader or check
        /// does as a side effect. A file with an empty user list falls back to the users of its
        /// enclosing folder.
        /// </summary>
        private void SharedFileCheck(ListFolderEntry entry, string currentMemberId, IDropboxServiceReader dropboxServiceReader, List<UserDetail> entryUsers)
        {
            if (dropboxServiceReader.IsTeam)
            {
                return ;
            }
            // With permission reporting on but Users null, nothing is checked for the file.
            if (entry.Users != null && Options.ReportOnFilePermissions)
            {
                // An empty user list on the file falls back to the enclosing folder's users, but
                // only when that list is non-empty.
                if (!entry.Users.Any())
                {
                    if (entryUsers != null && entryUsers.Any())
                    {
                        SharedFolderSharingCheck(entryUsers, currentMemberId);
                    }
                }
                else
                {
                    SharedFolderSharingCheck(entry.Users, currentMemberId);
                }
            }
            else if (!Options.ReportOnFilePermissions)
            {
                // no access to see if shared with self, but we know is sharedinfo is there
                dropboxServiceReader.IsSharedFileOwner(entry.Id, currentMemberId, entry);
            }
        }

        /// <summary>
        /// True only when a user has the access tag looked up here and a team member id equal to
        /// the current member; a null list gives false.
        /// </summary>
        private bool SharedFolderSharingCheck(List<UserDetail> users, string currentMemberId)
        {
            var sameUser = false;
            if (users != null)
            {
                // Users whose access tag is something else, or whose team member id is null, never
                // match, even when the id would otherwise be the current member.
                sameUser= users.Any(user => user.AccessType.Tag.Equals(StringPool.Lookup(-991627090)) && user.User.TeamMemberId != null && user.User.TeamMemberId.Equals(currentMemberId));
            }
            return sameUser;
        }

        /// <summary>
        /// Editor and viewer counts are added up across users, groups and invitees; for example 2
        /// user editors, 1 group viewer and 1 invitee editor add 4 to both the user's and the
        /// overall permission totals. External sharing is counted once per item, not per
        /// permission.
        /// </summary>
        private void ReportEnvironmentFolderSharingForUser(DropboxEnvironmentScanUnit unit, ListFolderEntry entry, ScanProcessUserContextBase scanUserContext)
        {
            // Permission counts are filled only when a document sharing type is configured;
            // external sharing and limited-access analysis below run either way.
            if (_configuration.DropboxDocumentSharingType != DocumentEmailSharingType.None)
            {
                if (entry.Users != null && entry.Users.Count > 0)
                {
                    // Each list is split by comparing the access tag with two pooled tag strings;
                    // entries with a null access type, or with any other tag, are counted as
                    // neither editor nor viewer.
                    unit.UsersEditor = entry.Users.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627199));
                    unit.UsersViewer = entry.Users.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627150));
                }

                if (entry.Groups != null && entry.Groups.Count > 0)
                {
                    unit.GroupsEditor = entry.Groups.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627199));
                    unit.GroupsViewer = entry.Groups.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627150));
                }

                if (entry.Invitees != null && entry.Invitees.Count > 0)
                {
                    unit.InviteesEditor = entry.Invitees.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627199));
                    unit.InviteesViewer = entry.Invitees.Count(id => id.AccessType != null && id.AccessType.Tag == StringPool.Lookup(-991627150));
                }

                // Counts not set above keep the unit's own initial values, so an entry with no
                // groups adds only its user and invitee counts.
                int totalSharedPermissionsCount = unit.UsersEditor + unit.UsersViewer + unit.GroupsEditor + unit.GroupsViewer + unit.InviteesEditor + unit.InviteesViewer;

                // The same total is added to the per-user context and to the run-wide statistics,
                // so both totals grow together.
                scanUserContext.TotalPermissionCount += totalSharedPermissionsCount;
                _statistics.Entity.TotalPermissionCount += totalSharedPermissionsCount;
            }

            if (unit.SharedExternally)
            {
                // Counted per reported item and only when permission reporting is on, since this
                // method is called only then.
                _statistics.Entity.TotalExternalPermissionCount++;
            }

            // Analyze for user transformation requirements
            if (_permissionCache != null)
            {
                // Folders and files use separate cache analyses, chosen by the unit's IsFolder
                // flag rather than by the entry.
                var transformationInfo = unit.IsFolder
                    ? _permissionCache.AnalyzeFolderOnDemand(entry)
                    : _permissionCache.AnalyzeFileOnDemand(entry);

                unit.RequiresLimitedAccess = transformationInfo.RequiresTransformation;
                unit.LimitedAccessReason = transformationInfo.Reason;
                // A null member list counts as zero, so a unit that needs no change reports 0
                // removed and 0 downgraded.
                unit.RemovedMembersCount = transformationInfo.RemovedMembers?.Count ?? 0;
                unit.DowngradedRolesCount = transformationInfo.DowngradedRoleMembers?.Count ?? 0;
                if (transformationInfo.RequiresTransformation)
                {
                    // Removed members take precedence over downgraded roles when naming the
                    // restriction type.
                    unit.RestrictionType = transformationInfo.RemovedMembers?.Any() == true ? StringPool.Lookup(-991630831) : transformationInfo.DowngradedRoleMembers?.Any() == true ? StringPool.Lookup(-991630745) : string.Empty;
                }

                // Update statistics
                UpdateNegativeAclStatistics(unit.IsFolder, transformationInfo.RequiresTransformation,
                    unit.RemovedMembersCount, unit.DowngradedRolesCount);
            }
        }

        /// <summary>
        /// Applies the sharing check and then the report logic to each file of one page, in listing
        /// order.
        /// </summary>
        private void ProcessEntryFiles(FileBatchContext context, List<UserDetail> users)
        {
            foreach (var entry in context.GetEntries())
            {
                // Files inside a shared folder take the shared folder id as parent; otherwise the
                // id of the listed folder is used.
                entry.ParentFolderId = !string.IsNullOrEmpty(context.GetParentFolderId()) ? context.GetParentFolderId() : context.GetRootFolderId();
                // The sharing check runs before reporting and its result is not kept; for team
                // readers it returns at once.
                SharedFileCheck(entry, context.GetTeamMemberId(), context.GetReader(), users);
                ProcessEntryFile(entry, context, context.GetReader().IsTeam);
            }
        }

        /// <summary>
        /// Counts a single file, applies the document rules, writes a report row the first time the
        /// file id is seen, and adds the file's size to the user and team totals. Any exception is
        /// logged and recorded against the user with the file's name, and processing moves on.
        /// </summary>
        void ProcessEntryFile(ListFolderEntry entry, FileBatchContext context, bool isTeam)
        {
            // Stays zero when the entry has no size, so such a file adds nothing to any size
            // total.
            var sizeInBytes = (long)0;
            string title = string.Empty;
            try
            {
                title = entry.Name;
                // Total file count and size include every listed file, before the document rules
                // are applied; only files passing the rules add to the user's counts.
                _statistics.Entity.TotalFileCount++;
                // The MIME type is worked out from the file name alone and is used both by the
                // document rules and in the report row.
                var mimeType = ExtractMimeTypeFromPath(entry.Name);
                var documentFilter = CreateDocumentFilterModel(entry, context.GetItemToScan().ExportUserName, mimeType );
                sizeInBytes = entry.Size ?? 0;
                _statistics.Entity.TotalFileSize += sizeInBytes;

                // Files that fail the document rules add to the run-wide totals above but to none
                // of the user's or team's counts, only to the skipped counts.
                if (CheckDocumentRules(documentFilter))
                {
                    context.GetUserContext().UserFilesCount++;
                    var sharedExternally = IsFolderSharingExternally(entry);
                    // A file already seen, for example through another shared path, still counts
                    // toward user and team totals but gets no second report row.
                    if (_statistics.AddUniqueFile(entry.Id, sizeInBytes))
                    {
                        var validation = IsFolderValidForExchange(context.GetItemToScan(), entry, false, sharedExternally);
                        var unit = new DropboxEnvironmentScanUnit(validation)
                        {
                            UserId = context.GetItemToScan().ExportUserName,
                            Id = entry.Id,
                            Name = entry.Name,
                            Owner = string.IsNullOrEmpty(context.GetItemToScan().ExportUserName) ? string.Empty : context.GetItemToScan().ExportUserName,
                            Size = entry.Size ?? 0,
                            ParentId = !string.IsNullOrEmpty(context.GetParentFolderId()) ? context.GetParentFolderId() : context.GetRootFolderId(),
                            Path = string.IsNullOrEmpty(entry.PathLower) ? string.Empty : entry.PathLower,
                            MimeType = mimeType,
                            IsFolder = false,
                            SourcePlatform = StringPool.Lookup(-991631449),
                            SharedExternally = sharedExternally,
                            InsideTeamFolder = isTeam,
                            PathDepth = ExtractPathDeep(entry.ParentPath ?? string.Empty, context.GetUserContext().FolderToScanPathDeep, StringSplitOptions.RemoveEmptyEntries),
                            DateCreated = entry.ServerModified ?? DateTimeUtility.EpochTime,
                            DateModified = entry.ClientModified ?? DateTimeUtility.EpochTime,
                        };
                        if (Options.ReportOnFilePermissions)
                        {
                            ReportEnvironmentFolderSharingForUser(unit, entry, context.GetUserContext());
                        }
                        SaveUnitReport(unit);
                    }
                    // Size is added to the user's total even for a file already seen, so the same
                    // file reached twice adds its size twice here.
                    context.GetUserContext().TotalFileSize += sizeInBytes;
                    if (isTeam)
                    {
                        // Team size and count follow the reader's team flag, not the entry's
                        // sharing state.
                        _statistics.Entity.TeamFilesSize += sizeInBytes;
                        _statistics.Entity.TeamFilesCount++;
                    }
                }
                else
                {
                    _logger.Trace(StringPool.Lookup(-991630611), entry.Name);
                    _statistics.Entity.TotalSkippedFileCount++;
                    context.GetUserContext().TotalSkippedFilesCount++;

                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, StringPool.Lookup(-991630669), title);
                AddError(context.GetUserContext().ExportName, StringPool.Lookup(-991630780) + title + StringPool.Lookup(-991628464), false);
            }
            finally
            {
                // Statistics are saved after every file, whether it was reported, skipped or
                // failed.
                _statistics.Save();
            }
        }

        /// <summary>
        /// Builds the input for the document rules; missing modified dates fall back to the epoch
        /// time, and the message id is derived from the file id and the user id.
        /// </summary>
        private DocumentFilterModel CreateDocumentFilterModel(ListFolderEntry entry, string userId, string mimeType )
        {
            return new DocumentFilterModel
            {
                Extension = entry.Extension,
                IsFolder = false,
                Created = entry.ServerModified.GetValueOrDefault(DateTimeUtility.EpochTime),
                LastModified = entry.ClientModified.GetValueOrDefault(DateTimeUtility.EpochTime),
                MessageId = GetMessageId(entry.Id, userId),
                MimeType = mimeType ,
                Title = entry.Name,
                UserId = userId
            };
        }
        /// <summary>
        /// The explicit interface method forwards to the class's own CleanUp, so callers holding
        /// only IEnvironmentScanner reach the same cleanup.
        /// </summary>
        void IEnvironmentScanner.CleanUp()
        {
            CleanUp();
        }

        /// <summary>
        /// Holds the state of one folder listing. The same instance is reused across that folder's
        /// pages with only the cursor changed, while each child folder gets a new instance that
        /// shares the reader, user context and item.
        /// </summary>
        private sealed class FolderScanContext
        {
            private IDropboxServiceReader _reader;
            /// <summary>
            /// Empty for the account root; otherwise a folder id, except before the entry folder is
            /// read, when it holds the normalised path.
            /// </summary>
            private string _folderPath;
            /// <summary>
            /// The shared folder id whose rows take it as parent; empty or null when the folder is
            /// not reached through a shared folder.
            /// </summary>
            private string _parentFolderId;
            private ScanProcessUserContextBase _userContext;
            /// <summary>
            /// Empty for the first page; set to the returned cursor before each continuation call.
            /// </summary>
            private string _cursor;
            private ItemToScan _itemToScan;

            public IDropboxServiceReader GetReader()
            {
                return _reader;
            }

            public void SetReader(IDropboxServiceReader reader)
            {
                _reader = reader;
            }

            public string GetFolderPath()
            {
                return _folderPath;
            }

            public void SetFolderPath(string folderPath)
            {
                _folderPath = folderPath;
            }

            public string GetParentFolderId()
            {
                return _parentFolderId;
            }

            public void SetParentFolderId(string parentFolderId)
            {
                _parentFolderId = parentFolderId;
            }

            public ScanProcessUserContextBase GetUserContext()
            {
                return _userContext;
            }

            public void SetUserContext(ScanProcessUserContextBase userContext)
            {
                _userContext = userContext;
            }

            public string GetCursor()
            {
                return _cursor;
            }

            public void SetCursor(string cursor)
            {
                _cursor = cursor;
            }

            public ItemToScan GetItemToScan()
            {
                return _itemToScan;
            }

            public void SetItemToScan(ItemToScan itemToScan)
            {
                _itemToScan = itemToScan;
            }
        }

        /// <summary>
        /// Carries what ProcessEntryFiles and ProcessEntryFile need for one page of files, so every
        /// file on that page uses the same reader, member id and parent ids.
        /// </summary>
        private sealed class FileBatchContext
        {
            private IDropboxServiceReader _reader;
            /// <summary>
            /// The file entries of one page; their ParentFolderId values are overwritten while the
            /// batch is processed.
            /// </summary>
            private List<ListFolderEntry> _entries;
            private ScanProcessUserContextBase _userContext;
            private string _teamMemberId;
            private ItemToScan _itemToScan;
            private string _parentFolderId;
            /// <summary>
            /// The id of the folder being listed; used as the parent of each file when no shared
            /// parent id is set.
            /// </summary>
            private string _rootFolderId;

            public IDropboxServiceReader GetReader()
            {
                return _reader;
            }

            public void SetReader(IDropboxServiceReader reader)
            {
                _reader = reader;
            }

            public List<ListFolderEntry> GetEntries()
            {
                return _entries;
            }

            public void SetEntries(List<ListFolderEntry> entries)
            {
                _entries = entries;
            }

            public ScanProcessUserContextBase GetUserContext()
            {
                return _userContext;
            }

            public void SetUserContext(ScanProcessUserContextBase userContext)
            {
                _userContext = userContext;
            }

            public string GetTeamMemberId()
            {
                return _teamMemberId;
            }

            public void SetTeamMemberId(string teamMemberId)
            {
                _teamMemberId = teamMemberId;
            }

            public ItemToScan GetItemToScan()
            {
                return _itemToScan;
            }

            public void SetItemToScan(ItemToScan itemToScan)
            {
                _itemToScan = itemToScan;
            }

            public string GetParentFolderId()
            {
                return _parentFolderId;
            }

            public void SetParentFolderId(string parentFolderId)
            {
                _parentFolderId = parentFolderId;
            }

            public string GetRootFolderId()
            {
                return _rootFolderId;
            }

            public void SetRootFolderId(string rootFolderId)
            {
                _rootFolderId = rootFolderId;
            }
        }
    }
}
