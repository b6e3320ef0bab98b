/*
 * Scans one Box export user's folder tree, adds folder, file, size and skip counts to the shared
 * statistics, and saves a report unit for each owned folder and each downloadable owned file.
 * Process stores the options, may load internal user logins, initializes validators and runs
 * ProcessExport on a worker thread. ProcessExport opens statistics, creates a permission cache
 * only for Google imports, builds and sets up a reader for the export user and passes it to
 * ProcessSingleUserScan. Its finally block always disposes the cache and saves statistics.
 * ScanUserFolder recurses, ProcessFilesInFolder handles files, and SaveUnitReportIfNeeds merges
 * collaborator, role and cache results into each unit.
 */
using System.Text.RegularExpressions;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Box.Export;
using MelveVia.Migrate.Migration.Box.Interface;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Box;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Validation;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.Models;
using MelveVia.Migrate.Migration.Report.EnvironmentScan;
using NLog;

namespace MelveVia.Migrate.Migration.Box;

/// <summary>
/// Сканер среды Box.
/// Выполняет сканирование содержимого Box-аккаунтов с режимом «один скан на пользователя».
/// Для каждого экспортируемого пользователя создаётся собственный <see cref="IBoxServiceReader"/>.
/// </summary>
public partial class BoxEnvironmentScanner : EnvironmentScanner<BoxEnvironmentScanUnit, BoxEnvironmentScanUnitCsvMapping>, IEnvironmentScanner
{
    private readonly Logger _logger = LogManager.GetLogger(nameof(BoxEnvironmentScanner));
    private readonly IBoxServiceReaderFactory _boxServiceReaderFactory;
    private readonly IDbAccessCreator _dbAccessCreator;
    /// <summary>
    /// Logins that GetExternalCollaborators leaves out. It stays empty unless LoadInternalUsers
    /// succeeds, and while empty every collaborator login counts as external.
    /// </summary>
    private List<string> _internalUsers = new List<string>();
    /// <summary>
    /// Root folder names keyed by export user name, read by both Fill methods. An entry must exist
    /// for the export name before any Exchange report item is built, because the
    /// ConcurrentDictionary indexer throws KeyNotFoundException for a missing key.
    /// </summary>
    private readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> _rootFolderCache = new();
    /// <summary>
    /// Lives for a single ProcessExport call. While it is null, SaveUnitReportIfNeeds skips the
    /// limited-access analysis entirely.
    /// </summary>
    private IBoxPermissionCache _permissionCache;
    /// <summary>
    /// Its negation is passed to HandleGlobalException when the whole export fails.
    /// </summary>
    private bool _hasErrors;

    /// <summary>
    /// Инициализирует экземпляр <see cref="BoxEnvironmentScanner"/>.
    /// </summary>
    /// <param name="configuration">Параметры конфигурации.</param>
    /// <param name="boxServiceReaderFactory">Фабрика для создания сервиса чтения Box.</param>
    /// <param name="htmlReportWriter">Интерфейс для записи HTML-отчетов.</param>
    /// <param name="dbAccessCreator">Интерфейс для создания сессий.</param>
    public BoxEnvironmentScanner(
        Configuration configuration,
        IBoxServiceReaderFactory boxServiceReaderFactory,
        IHtmlFileReportWriter htmlReportWriter,
        IDbAccessCreator dbAccessCreator)
        : base(configuration, htmlReportWriter, dbAccessCreator)
    {
        _boxServiceReaderFactory = boxServiceReaderFactory;
        // Kept apart from the base copy because ProcessExport passes it to BoxPermissionCache.
        _dbAccessCreator = dbAccessCreator;
    }

    /// <inheritdoc />
    protected override void InitValidators()
    {
        // The Box item validator is added after the base validators are set up.
        base.InitValidators();
        _exchangeScanItemValidators.Add(new BoxItemValidator());
    }

    /// <inheritdoc />
    public async Task Process(EnvironmentScanProcessOptions options)
    {
        // Stored first because the Fill and SaveUnitReportIfNeeds methods read
        // Options.ReportOnFilePermissions during the scan.
        Options = options;

        if (options.ReportOnFilePermissions)
        {
            // A reader built with empty strings for both names, used only to fetch the user list
            // for internal login filtering.
            var permissionReader = _boxServiceReaderFactory.Create(_configuration, string.Empty, string.Empty);
            LoadInternalUsers(permissionReader);
        }

        InitValidators();

        // Runs the synchronous scan on the thread pool so the caller can await it.
        await Task.Run(() => ProcessExport(options.ItemToScan));
    }

    private void ProcessExport(ItemToScan export)
    {
        try
        {
            _logger.Debug("Starting scan for Export: {ExportUserName} | Folder: {Folder}", export.ExportUserName, export.Folder);

            // Opens the statistics store, keyed by the item key text and export type, before any
            // counter below is changed.
            InitStatisticsDb(export.ItemKey.ToString(), export.ExportType);

            // The cache is built only when the import platform is Google. Otherwise
            // _permissionCache stays null and no limited-access fields are filled in.
            if (PlatformHelper.IsGoogleImport(_configuration.MigrationPlatformImport))
            {
                _permissionCache = new BoxPermissionCache(
                    _configuration,
                    export.ExportUserName,
                    _dbAccessCreator);

                _logger.Debug("Enhanced scanning enabled | Export: {Export}", export.ExportUserName);
            }

            var boxService = _boxServiceReaderFactory.Create(
                _configuration,
                string.Empty,
                export.ExportUserName);

            // The reader must be set up before ProcessSingleUserScan lists anything with it.
            boxService.SetUp();

            ProcessSingleUserScan(boxService, export);
        }
        catch (Exception exc)
        {
            HandleGlobalException(exc, export, !_hasErrors);
        }
        finally
        {
            // Runs on success and on failure alike. Setting the field to null means a later export
            // starts without a stale cache, and statistics are saved even after an error.
            _permissionCache?.Dispose();
            _permissionCache = null;
            SaveStatistics();
        }
    }

    /// <summary>
    /// Собирает логины collaborators элемента <paramref name="item"/>, исключая внутренних пользователей.
    /// </summary>
    /// <param name="boxReader">Сервис чтения Box.</param>
    /// <param name="item">Элемент, для которого получаем collaborators.</param>
    /// <returns>Список логинов внешних collaborators.</returns>
    private List<string> GetExternalCollaborators(IBoxServiceReader boxReader, BoxItem item)
    {
        // On any failure this list is returned empty, so callers treat the item as having no
        // external collaborators.
        var result = new List<string>();

        try
        {
            var collaborations = boxReader.GetCollaborations(item, item.Name);
            if (collaborations?.Entries != null && collaborations.Entries.Any())
            {
                foreach (var collaboration in collaborations.Entries)
                {
                    // A collaboration with no AccessibleBy has no login to report, so it is
                    // skipped.
                    if (collaboration.AccessibleBy == null)
                    {
                        continue;
                    }

                    var login = collaboration.AccessibleBy.Login;
                    // string.Equals here is ordinal and case-sensitive. With internal users [a@x,
                    // b@x] and collaborators a@x, c@y, c@y, the result is [c@y, c@y]. Duplicate
                    // logins are kept.
                    if (_internalUsers.Any(x => string.Equals(x, login)))
                    {
                        continue;
                    }

                    result.Add(login);
                }
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so one item's collaboration lookup cannot stop
            // the scan.
            _logger.Warn(ex, "Failed to retrieve collaborations for folder: {Name}", item.Name);
        }

        return result;
    }

    /// <summary>
    /// Рекурсивно сканирует обладаемые пользователем папки.
    /// </summary>
    /// <param name="boxReader">Сервис чтения Box.</param>
    /// <param name="item">Сканируемый элемент.</param>
    /// <param name="userContext">Результат сканирования пользователя.</param>
    private void ScanUserFolder(IBoxServiceReader boxReader, BoxFolder item, ScanProcessUserContextBase userContext)
    {
        // Starts empty so the catch message has a value even if the failure happens before the
        // name is read.
        var folderName = string.Empty;

        try
        {
            if (item == null)
            {
                return;
            }

            folderName = item.Name;
            var folderId = item.Id;
            // A null OwnedBy throws here. The outer catch handles it and marks the user scan
            // Failed.
            var isOwnedByUser = item.OwnedBy.Login == userContext.ExportName;

            // "0" is Box's root folder id. The root is walked but not counted, and no report unit
            // is saved for it.
            if (folderId != "0")
            {
                _statistics.AddUniqueFolder(folderId);
                _statistics.Entity.TotalFolderCount++;

                if (isOwnedByUser)
                {
                    userContext.UserFoldersCount++;
                }
            }

            // Children are listed even for folders the user does not own, so recursion passes
            // through shared folders. Only owned items are counted and reported.
            var children = boxReader.ListFolder(folderId);

            if (isOwnedByUser && folderId != "0")
            {
                var folderValidationResult = FillExchangeFolderValidationResultIfNeeds(boxReader, item, userContext);
                SaveUnitReportIfNeeds(boxReader, item, true, userContext, folderValidationResult);
            }

            // Web links go along with files. ProcessFilesInFolder decides which of them are
            // skipped.
            var filesInFolder = children.Where(x => x.Type == BoxType.file || x.Type == BoxType.web_link).ToList();
            if (filesInFolder.Any())
            {
                ProcessFilesInFolder(boxReader, filesInFolder, userContext);
            }

            var foldersInFolder = children.Where(x => x.Type == BoxType.folder);
            // Each subfolder is fetched in full before recursing. If that fetch fails, only this
            // subfolder is logged as an error and its siblings still run. Cancellation is rethrown
            // so the whole scan stops.
            foreach (var folder in foldersInFolder)
            {
                var nestedFolderName = string.Empty;

                try
                {
                    var folderItem = boxReader.GetFolderInformationFull(folder.Id);

                    nestedFolderName = folderItem.Name;

                    // recursive scan folders
                    ScanUserFolder(boxReader, folderItem, userContext);
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch (Exception exception)
                {
                    _logger.Error(exception, "Export failed | Details: {Details}", exception.GetFlattenedMessage());
                    // nestedFolderName is still empty here when GetFolderInformationFull itself
                    // threw. Errors deeper in the tree are caught by the recursive call's own
                    // outer catch.
                    AddError(userContext.ExportName, $"folder [{nestedFolderName}] failed to export.", false);
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            _logger.Error(exception, "Export failed | Details: {Details}", exception.GetFlattenedMessage());
            AddError(userContext.ExportName, $"folder [{folderName}] failed to export.", false);
            // Only this outer catch marks the user scan Failed. A failed subfolder fetch in the
            // loop above logs an error but leaves the status unchanged.
            userContext.ScanStatus = ScanProcessUserContextBase.ScanProcessStatus.Failed;
        }
    }

    /// <summary>
    /// Обрабатывает коллекцию файлов.
    /// </summary>
    /// <param name="boxReader">Сервис чтения Box.</param>
    /// <param name="files">Коллекция файлов.</param>
    /// <param name="userContext">Результат сканирования пользователя.</param>
    private void ProcessFilesInFolder(IBoxServiceReader boxReader, List<BoxItem> files, ScanProcessUserContextBase userContext)
    {
        foreach (var item in files)
        {
            // Items the export user does not own are skipped silently and do not count as skipped
            // files.
            if (item.OwnedBy.Login != userContext.ExportName)
            {
                continue;
            }

            // TotalFileCount and TotalFileSize include owned web links and zip files, which are
            // skipped below.
            _statistics.Entity.TotalFileCount++;

            var extension = item.Name.GetExtensionSafe();
            var mimeType = extension.GetMimeTypeFromExtension();
            // Document rules are checked for every owned item, including those that are then
            // skipped. Missing dates fall back to default(DateTime).
            CheckDocumentRules(new DocumentFilterModel
            {
                Created = item.CreatedAt ?? default,
                Extension = extension,
                IsFolder = false,
                LastModified = item.ModifiedAt ?? default,
                MessageId = GetMessageId(item.Id, userContext.ExportName),
                MimeType = mimeType,
                Title = item.Name,
                UserId = userContext.ExportName
            });

            _statistics.Entity.TotalFileSize += item.Size ?? 0L;

            // Web links are never downloaded, and neither are items whose extension equals "zip"
            // under an ordinal, case-sensitive compare.
            var shouldDownloadFile =
                item.Type != BoxType.web_link
                && !extension.Equals("zip");

            if (shouldDownloadFile)
            {
                var fileValidationResult = FillExchangeItemValidationResultIfNeeds(boxReader, item, userContext);
                SaveUnitReportIfNeeds(boxReader, item, false, userContext, fileValidationResult);

                userContext.UserFilesCount++;
                // Only downloadable files reach the unique-file statistics and the per-user
                // counters.
                _statistics.AddUniqueFile(item.Id, item.Size ?? 0L);
                userContext.TotalFileSize += item.Size ?? 0L;
            }
            else
            {
                // A skipped item adds to both the global and the per-user skipped counts.
                _statistics.Entity.TotalSkippedFileCount++;
                userContext.TotalSkippedFilesCount++;
            }
        }
    }

    /// <summary>
    /// Builds a report item only when the destination is Exchange; otherwise it returns an empty
    /// validation result. Missing dates become the Unix epoch.
    /// </summary>
    private ScanItemValidationResult FillExchangeItemValidationResultIfNeeds(IBoxServiceReader boxReader, BoxItem item,
        ScanProcessUserContextBase scanProcessUserContext)
    {
        if (IsExchangeDestination())
        {
            var exchangeItem = new BoxReportItem
            {
                ExportUserName = scanProcessUserContext.ExportName,
                ImportUserName = scanProcessUserContext.ImportName,
                ItemName = item.Name,
                Path = item.BuiltPath,
                RootFolder = _rootFolderCache[scanProcessUserContext.ExportName],
                IsFolder = false,
                ImportType = scanProcessUserContext.ImportType,
                Size = item.Size ?? 0,
                Created = item.CreatedAt ?? DateTimeUtility.EpochTime,
                Updated = item.ModifiedAt ?? DateTimeUtility.EpochTime
            };

            // Заполняем ExternalCollaborators только при опции ReportOnFilePermissions и наличии collaborations у файла
            if (Options.ReportOnFilePermissions)
            {
                // Collaborators are fetched only for a BoxFile whose HasCollaborations is true. A
                // null value counts as false.
                if (item is BoxFile file && file.HasCollaborations.GetValueOrDefault(false))
                {
                    exchangeItem.ExternalCollaborators = GetExternalCollaborators(boxReader, item);
                }
            }

            return ValidateReportItem(exchangeItem);
        }

        return new ScanItemValidationResult();
    }

    /// <summary>
    /// Same as the file version, but the item has no Size and IsFolder is true.
    /// </summary>
    private ScanItemValidationResult FillExchangeFolderValidationResultIfNeeds(IBoxServiceReader boxReader, BoxFolder folder,
        ScanProcessUserContextBase scanProcessUserContext)
    {
        if (IsExchangeDestination())
        {
            var exchangeItem = new BoxReportItem
            {
                ExportUserName = scanProcessUserContext.ExportName,
                ImportUserName = scanProcessUserContext.ImportName,
                ItemName = folder.Name,
                Path = folder.BuiltPath,
                RootFolder = _rootFolderCache[scanProcessUserContext.ExportName],
                IsFolder = true,
                ImportType = scanProcessUserContext.ImportType,
                Created = folder.CreatedAt ?? DateTimeUtility.EpochTime,
                Updated = folder.ModifiedAt ?? DateTimeUtility.EpochTime
            };

            // Заполняем ExternalCollaborators только при опции ReportOnFilePermissions и наличии collaborations у папки
            if (Options.ReportOnFilePermissions)
            {
                if (folder.HasCollaborations.GetValueOrDefault(false))
                {
                    exchangeItem.ExternalCollaborators = GetExternalCollaborators(boxReader, folder);
                }
            }

            return ValidateReportItem(exchangeItem);
        }

        return new ScanItemValidationResult();
    }

    /// <summary>
    /// Сохраняет запись отчёта для файла или папки.
    /// </summary>
    /// <param name="boxReader">Сервис чтения Box.</param>
    /// <param name="item">Описатель объекта боксовской сущности.</param>
    /// <param name="isFolder">Признак папки.</param>
    /// <param name="userContext">Результат сканирования для аккаунта пользователя.</param>
    /// <param name="validationResult">Результат валидации.</param>
    private void SaveUnitReportIfNeeds(IBoxServiceReader boxReader, BoxItem item, bool isFolder,
        ScanProcessUserContextBase userContext, ScanItemValidationResult validationResult)
    {
        // A null item produces no unit and no statistics save.
        if (item == null)
        {
            return;
        }

        bool sharedExternally = false;
        if (Options.ReportOnFilePermissions)
        {
            // True when at least one collaborator login is missing from _internalUsers.
            sharedExternally = GetExternalCollaborators(boxReader, item).Any();
        }

        var parentId = (item.Parent != null)
            ? item.Parent.Id
            : string.Empty;

        // PathDepth gets the scan folder depth for folders and one more for files. MimeType is
        // taken from the name only for files.
        var unit = new BoxEnvironmentScanUnit(validationResult)
        {
            UserId = userContext.ExportName,
            Id = item.Id,
            Name = item.Name,
            Owner = userContext.ExportName,
            Size = item.Size.GetValueOrDefault(0),
            ParentId = string.IsNullOrEmpty(parentId) ? string.Empty : parentId,
            Path = string.IsNullOrEmpty(item.BuiltPath) ? string.Empty : item.BuiltPath,
            SourcePlatform = Constants.Platforms.Box,
            MimeType = isFolder ? string.Empty : ExtractMimeTypeFromPath(item.Name),
            IsFolder = isFolder,
            SharedExternally = sharedExternally,
            PathDepth = ExtractPathDeep(item.BuiltPath, isFolder ? userContext.FolderToScanPathDeep : userContext.FolderToScanPathDeep + 1),
            DateCreated = item.CreatedAt ?? DateTimeUtility.EpochTime,
            DateModified = item.ModifiedAt ?? DateTimeUtility.EpochTime
        };

        if (sharedExternally)
        {
            _statistics.Entity.TotalExternalPermissionCount++;
        }

        // Held so the permission cache analysis below can reuse it instead of fetching again.
        BoxCollection<BoxCollaboration>? collaborations = null;

        // Подсчёт ролей collaborators элемента
        if (Options.ReportOnFilePermissions && _configuration.BoxDocumentSharingType != DocumentEmailSharingType.None)
        {
            _logger.Debug("Retrieving collaborations for item: {Name}", item.Name);
            collaborations = boxReader.GetCollaborations(item, item.Name);

            if (collaborations?.Entries != null)
            {
                foreach (var collaboration in collaborations.Entries)
                {
                    var isKnownRole = true;

                    // Roles are compared in lower case. With the roles Editor, viewer and owner,
                    // Editor and Viewer each go up by 1, TotalPermissionCount goes up by 2, and
                    // owner is ignored.
                    switch (collaboration.Role.ToLower())
                    {
                        case "editor":
                            unit.Editor++;
                            break;
                        case "co-owner":
                            unit.CoOwner++;
                            break;
                        case "viewer uploader":
                            unit.ViewerUploader++;
                            break;
                        case "previewer uploader":
                            unit.PreviewerUploader++;
                            break;
                        case "viewer":
                            unit.Viewer++;
                            break;
                        case "previewer":
                            unit.Previewer++;
                            break;
                        case "uploader":
                            unit.Uploader++;
                            break;
                        default:
                            isKnownRole = false;
                            break;
                    }

                    if (isKnownRole)
                    {
                        userContext.TotalPermissionCount++;
                    }
                }
            }
        }

        if (_permissionCache != null)
        {
            // Fetches collaborations only when the role-counting block did not already load them.
            collaborations ??= boxReader.GetCollaborations(item, item.Name);

            var analysis = isFolder
                ? _permissionCache.AnalyzeFolderOnDemand(item as BoxFolder, collaborations)
                : _permissionCache.AnalyzeFileOnDemand(item as BoxFile, collaborations);

            unit.RequiresLimitedAccess = analysis.RequiresTransformation;
            unit.LimitedAccessReason = analysis.Reason;

            if (analysis.RequiresTransformation && !string.IsNullOrEmpty(analysis.Reason))
            {
                // The first run of digits in the reason becomes the unique collaborator count. In
                // a reason such as "shared with 12 collaborators", 12 is used. A digit run too
                // long for int fails TryParse, and the count is left unchanged.
                var match = Regex.Match(analysis.Reason, @"(\d+)");
                if (match.Success && int.TryParse(match.Groups[1].Value, out var collaboratorsCount))
                {
                    unit.UniqueCollaboratorsCount = collaboratorsCount;
                }
            }

            if (analysis.RequiresTransformation)
            {
                unit.RestrictionType = "LimitedAccess";
                _logger.Debug("Item requires limited access | Id: {Id} | Name: {Name} | Reason: {Reason}", item.Id, item.Name, analysis.Reason);
            }
        }

        // Called for every saved unit. A unit marked RequiresLimitedAccess is counted under the
        // folder or file side chosen by isFolder.
        UpdateNegativeAclStatistics(isFolder, unit.RequiresLimitedAccess, 0, 0);

        SaveUnitReport(unit);
        // Statistics are saved after each unit, so counts made so far survive if the scan later
        // fails.
        _statistics.Save();
    }


    /// <summary>
    /// Загружает список внутренних пользователей домена.
    /// </summary>
    /// <param name="service">Сервис чтения Box.</param>
    private void LoadInternalUsers(IBoxServiceReader service)
    {
        try
        {
            _logger.Debug("Loading internal users list...");
            // A single request using the maximum user page size.
            var users = service.GetUsers(BoxEndPoints.USER_MAX_PAGE_SIZE);

            // A null or empty result leaves the list as it was, which at startup is empty.
            if (users.IsNullOrEmpty())
            {
                _logger.Warn("The users list is missing!");
                return;
            }

            // Users without a login are dropped so that empty strings never match a collaborator.
            _internalUsers = users.Where(u => !string.IsNullOrEmpty(u.Login)).Select(u => u.Login).ToList();
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            // Other errors leave the list unchanged, so filtering continues with whatever it
            // already held.
            _logger.Warn(ex, "Error loading internal users list");
        }
    }

    /// <inheritdoc />
    protected override int ExtractPathDeep(string path, int userFolderPathDeep = 0, StringSplitOptions splitOptions = StringSplitOptions.None)
    {
        if (!string.IsNullOrEmpty(path))
        {
            // Leading slashes are trimmed, then a case-insensitive "All Files/" prefix is removed.
            // Remove(0, 9) drops the nine characters of "All Files" and keeps the slash, so "/All
            // Files/Docs/a.txt" becomes "/Docs/a.txt". The base method is always called with
            // StringSplitOptions.None, whatever the caller passes.
            path = path.TrimStart('/');
            if (path.StartsWith("All Files/", StringComparison.OrdinalIgnoreCase))
            {
                path = path.Remove(0, 9);
            }
        }

        return base.ExtractPathDeep(path, userFolderPathDeep, StringSplitOptions.None);
    }

    /// <inheritdoc />
    void IEnvironmentScanner.CleanUp()
    {
        // The interface's CleanUp forwards straight to the base class.
        base.CleanUp();
    }
}
