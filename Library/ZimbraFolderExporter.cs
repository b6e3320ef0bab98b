/*
 * Exports one Zimbra folder's mail, appointments, tasks or contacts for a single user. Each Export
 * method first skips folders the exporting user doesn't own, unless the matching incoming-folder
 * setting is on. It then pages through FetchItems with a search query until the fetch reports no
 * more items, building a type-specific exporter for each item. Every item goes through SaveItem,
 * which migrates it, decides whether to continue, writes an item result and updates the per-type
 * counters; the service and REST client share one token built in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NLog;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Zimbra;

internal sealed class ZimbraFolderExporter : ItemExporterBase
{
    private readonly ZimbraFolder _folder;
    private readonly UserConfiguration _userConfiguration;
    /// <summary>
    /// The same set instance the caller passed by reference; it is handed to ContinueMigration and
    /// to each ZimbraContactExporter.
    /// </summary>
    private readonly HybridSet<string> _processedMailIds;
    private readonly IImportMonitor _progressMonitor;
    private readonly ZimbraService _zimbraService;
    private readonly ZimbraRestClient _zimbraSoap;
    private readonly ZimbraUser _zimbraUser;
    private readonly IFailedItemManager _failedItemService;

    private static readonly Logger _logger = LogManager.GetLogger("ZimbraItemExporter");

    public ZimbraFolderExporter(Configuration configuration, ZimbraFolder folder, ZimbraUser zimbraUser, UserConfiguration userConfiguration, ref HybridSet<string> processedMailIds, IImportMonitor progressMonitor, IFailedItemManager failedItemService)
        :base (configuration, userConfiguration.ImportName)
    {
        this._folder = folder;
        this._zimbraUser = zimbraUser;
        this._userConfiguration = userConfiguration;
        this._processedMailIds = processedMailIds;
        this._userId = userConfiguration.ImportName;
        this._progressMonitor = progressMonitor;
        // Both the service and the REST client are built from one token for the export-side
        // account name, while _userId holds the import-side name, so ids and saved results are
        // keyed by the destination user.
        var zimbraToken = new ZimbraToken(configuration, _userConfiguration.ExportName);
        this._zimbraService = new ZimbraService(zimbraToken, _configuration);
        this._zimbraSoap = new ZimbraRestClient(zimbraToken, _configuration);
        this._failedItemService = failedItemService;
    }

    /// <summary>
    /// Returns the REST client
    /// </summary>
    /// <returns>ZimbraRestClient instance</returns>
    public ZimbraRestClient GetSession()
    {
        // Every item exporter created in this class receives this same client instance.
        return this._zimbraSoap;
    }

    /// <summary>
    /// Retrieves all the mail from a folder
    /// </summary>
    public void ExportMail(IUserStatistics statistics)
    {
        // The ownership check applies only when incoming mail folders are disabled; with the
        // setting on, folders owned by other users are exported too.
        if (!_configuration.ZimbraIncomingMailFolders)
        {
            if (!_folder.IsOwnedBy(_userConfiguration.ExportName))
            {
                _logger.Debug("Skipping {0} as it is not owned by the exporting user", _folder.Name);
                return;
            }
        }
        // Paging starts at offset 0 and advances by 25 after each page; FetchItems sets more to
        // false on the last page, which ends the loop.
        int offset = 0;
        bool more = true;
        while (more)
        {
            // The lower bound is moved back one day, so a from date of the 10th gives an after:
            // value of the 9th, while the before: value is the configured to date unchanged.
            var searchQuery = $"inid:\"{_folder.FolderId}\" and after:\"{_configuration.EmailFromDate.AddDays(-1).ToZimbraDateString()}\" and before:\"{_configuration.EmailToDate.ToZimbraDateString()}\"";
            // Mail passes 0 for both numeric dates, so only the query string limits the range.
            foreach (var email in _folder.FetchItems(_zimbraService, offset, 0, 0, searchQuery, ref more))
            {
                // SaveItem's return value is ignored here; a failed item is counted inside
                // SaveItem and the loop moves on to the next one.
                var exporter = new ZimbraMailExporter(_configuration, email, _userConfiguration, _folder, GetSession(), _failedItemService);
                SaveItem(statistics, exporter, email);
            }
            offset += 25;
        }
    }

    /// <summary>
    /// retrieves all the appointments in a folder for migration
    /// </summary>
    public void ExportAppointments(IUserStatistics statistics)
    {
        // The ownership check applies only when incoming appointment folders are disabled.
        if (!_configuration.ZimbraIncomingAppointmentFolders)
        {
            if (!_folder.IsOwnedBy(_userConfiguration.ExportName))
            {
                _logger.Debug("Skipping {0} as it is not owned by the exporting user", _folder.Name);
                return;
            }
        }

        // ACLs are saved once per folder, before any item; the default calendar folder is stored
        // under MAIN_CALENDAR, any other under its own name.
        _logger.Debug("Getting appointments in folder: {0}", _folder.Name);

        //extract the acls from the appointments folder and save it.
        SaveFolderAcls(_folder.FolderType.Equals(BasicFolderType.Default) ? InternalCalendar.MAIN_CALENDAR : _folder.Name, _folder.Acls);

        int offset = 0;
        bool more = true;
        while (more)
        {
            // Appointments pass the range both as epoch milliseconds and in the query, whose
            // bounds are widened by one day on each side: a range of the 10th to the 20th becomes
            // after: the 9th and before: the 21st.
            var folderEmails = _folder.FetchItems(_zimbraService, offset, _configuration.AppointmentsFromDate.MillisecondsSinceEpoch(), _configuration.AppointmentsToDate.MillisecondsSinceEpoch(),
                $"inid:\"{_folder.FolderId}\" and after:\"{_configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString()}\" and before:\"{_configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString()}\"", ref more);
            foreach (var email in folderEmails)
            {
                // Index 0 is used for the item as fetched; its separate instances get 1 and up
                // below.
                var exporter = new ZimbraCalendarExporter(_configuration, email, _zimbraUser, _userConfiguration, _folder, GetSession(), 0);
                // Only when SaveItem returned null and the exporter reports a recurrence conflict
                // are its instances exported one by one with indexes 1, 2, 3 and so on; a
                // successful save skips this.
                if(SaveItem(statistics, exporter, email) == null && exporter.HasRecurrenceConflict())
                {
                    var index = 1;
                    var recurringInstances = exporter.GetItems();
                    foreach(var instance in recurringInstances)
                    {
                        var newExporter = new ZimbraCalendarExporter(_configuration, instance, _zimbraUser, _userConfiguration, _folder, GetSession(), index);
                        SaveItem(statistics, newExporter, instance);
                        index++;
                    }
                }
            }
            offset += 25;
        }
    }

    /// <summary>
    /// retrieves all the tasks in a folder for migration
    /// </summary>
    public void ExportTasks(IUserStatistics statistics)
    {
        // Tasks reuse the appointment date range, both as epoch milliseconds and in the widened
        // query.
        if (!_configuration.ZimbraIncomingTaskFolders)
        {
            if (!_folder.IsOwnedBy(_userConfiguration.ExportName))
            {
                _logger.Debug("Skipping {0} as it is not owned by the exporting user", _folder.Name);
                return;
            }
        }
        int offset = 0;
        bool more = true;
        while (more)
        {
            var folderEmails = _folder.FetchItems(_zimbraService, offset, _configuration.AppointmentsFromDate.MillisecondsSinceEpoch(), _configuration.AppointmentsToDate.MillisecondsSinceEpoch(),
                $"inid:\"{_folder.FolderId}\" and after:\"{_configuration.AppointmentsFromDate.AddDays(-1).ToZimbraDateString()}\" and before:\"{_configuration.AppointmentsToDate.AddDays(1).ToZimbraDateString()}\"", ref more);
            foreach (var email in folderEmails)
            {
                var exporter = new ZimbraTaskExporter(_configuration, email, _userConfiguration, _folder, GetSession());
                SaveItem(statistics, exporter, email);
            }
            offset += 25;
        }
    }

    /// <summary>
    /// retrieves all the contacts in a folder for migration
    /// </summary>
    public void ExportContacts(IUserStatistics  statistics, bool exportGalShared)
    {
        // The ownership check applies only when incoming contact folders are disabled.
        if (!_configuration.ZimbraIncomingContactFolders)
        {
            if (!_folder.IsOwnedBy(_userConfiguration.ExportName))
            {
                _logger.Debug("Skipping {0} as it is not owned by the exporting user", _folder.Name);
                return;
            }
        }

        // GAL folders are stored under the fixed name GAL_SHARED_CONTACT_FOLDER rather than their
        // own folder name.
        var folderName = _folder.FolderType.Equals(BasicFolderType.GalContact) ? "GAL_SHARED_CONTACT_FOLDER": _folder.Name;
        // The address book is saved before any contact, whether or not a group is created.
        SaveAddressBook(_configuration, _userId, folderName); //save contact folder
        InternalGroup addressBookGroup = null;
        // A group is created only when CreateAddressBookGroups is on, exportGalShared is true and
        // the folder is not a GAL folder; otherwise addressBookGroup stays null.
        if (_configuration.CreateAddressBookGroups && exportGalShared)
        {
            //create the address book group
            if (!_folder.FolderType.Equals(BasicFolderType.GalContact))
            {
                addressBookGroup = AddressBookExporterUtil.SaveAddressBookContactGroup(_configuration, statistics, folderName, _userId);
            }
        }

        int offset = 0;
        bool more = true;
        while (more)
        {
            // The contact query has only the folder id, with no date bounds, and zero numeric
            // dates.
            foreach (var item in _folder.FetchItems(_zimbraService, offset, 0, 0, 
                $"inid:\"{_folder.FolderId}\"", ref more).Where( i => 
                {
                    // With exportGalShared false only groups pass the filter, with true only
                    // contacts, so a single call never exports both kinds.
                    if (!exportGalShared)
                    {
                        return i.MessageType.Equals(MelveVia.Migrate.Migration.Core.MessageType.Group);
                    }
                    return i.MessageType.Equals(MelveVia.Migrate.Migration.Core.MessageType.Contact);
                }))
            {
                var exporter = new ZimbraContactExporter(_configuration, item, _userConfiguration, _folder, GetSession(), _processedMailIds);
                var contactUid = SaveItem(statistics, exporter, item);
                // Members are added only for saved contacts and under the same three conditions as
                // group creation, so addressBookGroup is non-null whenever this call runs.
                if(contactUid != null && _configuration.CreateAddressBookGroups && exportGalShared)
                {
                    //create the address book group
                    if (!_folder.FolderType.Equals(BasicFolderType.GalContact))
                    {
                        AddressBookExporterUtil.AddAddressBookGroupMember(_configuration, statistics, addressBookGroup, contactUid, _userId);
                    }
                }
            }
            offset += 25;
        }
    }

    /// <summary>
    /// Saves a single item through the given exporter
    /// </summary>
    /// <param name="statistics">Statistics object</param>
    /// <param name="zimbraExporter">Exporter object</param>
    /// <param name="item">Zimbra Item object</param>
    /// <returns>Message id of the saved item, or null</returns>
    public string ExportItem(IUserStatistics statistics, IMigrationStep zimbraExporter, ZimbraItem item)
    {
        // Public entry for callers that build their own exporter; it behaves exactly as SaveItem.
        return SaveItem(statistics, zimbraExporter, item);
    }

    /// <summary>
    /// This function saves items from a zimbra exporter
    /// </summary>
    /// <param name="statistics">Statistics object</param>
    /// <param name="zimbraExporter">Exporter object</param>
    /// <param name="item">Zimbra Item object</param>
    /// <returns>Message id of the saved item, or null</returns>
    private string SaveItem(IUserStatistics statistics, IMigrationStep zimbraExporter, ZimbraItem item)
    {
        // The stop flag is checked before each item, and the exception aborts the whole folder
        // loop.
        if (Controller.Stop)
            throw new ZimbraExporterException("MelveVia.Migrate has been stopped by user.");

        // For example, item id 257 and user u1 give "257-u1".
        var messageId = item.Id + '-' + _userId;
        // The result object is created before migration so the catch block can record an error
        // against it.
        var output = GetItemResultExport(_configuration, messageId, _userId, item.MessageType);
        try
        {
            zimbraExporter.Migrate(_zimbraService, messageId);
            // From here on the exporter's id replaces the composed one for the result, failed-item
            // record, continuation check and progress report.
            messageId = zimbraExporter.GetMessageId(); // we need to do this incase the messageId changes
            output.Id = messageId;
            // The retry record is attached before the continuation check, so it is set even on
            // items that are then skipped.
            output.FailedItem = _failedItemService.CreateFailedItemRetry(_configuration, _userId, messageId, MelveVia.Migrate.Migration.Core.MessageType.Email, ZimbraFailedItemHelper.CreateMailId(item.Id), _userConfiguration.ExportName);
            // validate if item should continue being migrated
            if (!ContinueMigration(_configuration, messageId, _processedMailIds, item.MessageType, statistics, _userId))
            {
                // A skipped item returns null with no result saved and no counter changed.
                return null;
            }

            bool valid = true;
            // When CanHandle is true the item already exists: the result is marked as existing,
            // valid stays true, and the item is saved and counted as a success like a new one.
            if (!zimbraExporter.CanHandle(_userId))
            {
                _logger.Debug("Item has not been excluded.  MessageId: {0}", _messageId);
                // If TryReport or Verify fails, valid becomes false, so nothing is saved, no
                // counter changes and null is returned without an error.
                if (zimbraExporter.TryReport(statistics))
                {
                    output.Details = zimbraExporter.GetName();
                    if (!zimbraExporter.Verify(true, null))
                    {
                        valid = false;
                    }
                }
                else
                {
                    valid = false;
                }
            }
            else
            {
                // already exists
                output.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                output.Reason = "Item already exists for user.";
            }

            if(valid)
            {
                output.Save(true);
                IncreaseItemsSuccess(statistics, item, true);
                
                // report progress
                _progressMonitor?.CheckImport(messageId, zimbraExporter.GetOriginalSize(), statistics, item.MessageType, null);
                
                return messageId;
            }
        }
        catch (ImportThreadException)
        {
            // ImportThreadException propagates uncounted to the caller.
            throw;
        }
        catch (Exception e)
        {
            // Any other exception is counted as a failure and recorded as an item error, then null
            // is returned so the calling loop continues.
            IncreaseItemsSuccess(statistics, item, false);

            SaveItemError(output, messageId, item.MessageType, e, null);
        }
        return null;
    }

    private static void IncreaseItemsSuccess(IUserStatistics statistics, ZimbraItem item, bool result)
    {
        // Message types outside these five cases leave the statistics unchanged.
        switch (item.MessageType)
        {
            case MelveVia.Migrate.Migration.Core.MessageType.Email: 
                if (result) statistics.EmailExportSuccess++;
                else statistics.EmailExportFailure++;
                break;
            case MelveVia.Migrate.Migration.Core.MessageType.Calendar:
                if (result) statistics.AppointmentExportSuccess++;
                else statistics.AppointmentExportFailure++;
                break;
            case MelveVia.Migrate.Migration.Core.MessageType.Contact:
                if (result) statistics.ContactExportSuccess++;
                else statistics.ContactExportFailure++;
                break;
            case MelveVia.Migrate.Migration.Core.MessageType.Group:
                if (result) statistics.GroupExportSuccess++;
                else statistics.GroupExportFailure++;
                break;

            case MelveVia.Migrate.Migration.Core.MessageType.Task:
                if (result) statistics.TaskExportSuccess++;
                else statistics.TaskExportFailure++;
                break;
        }
    }

    /// <summary>
    /// Parses the root folder information
    /// </summary>
    /// <param name="pos">The position</param>
    /// <param name="more">More items to retrieve</param>
    /// <returns>List of zimbra items</returns>
    private IEnumerable<ZimbraItem> PullAllRootFolder(int pos, long startDate, long endDate, string searchQuery, ref bool more)
    {
        try
        {
            _logger.Debug("Pulling root folder:{0}", _folderName);
            string response;
            // The range search is used only when both dates are non-zero; if either is zero the
            // plain folder search runs.
            if (startDate != 0 && endDate != 0)
            {
                response = _zimbraService.SearchFolderItemsInRange(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), startDate, endDate, pos, ZimbraFolder.GetFolderItemType(_folder.FolderType), searchQuery);
            }
            else
            {
                response = _zimbraService.SearchFolderItems(ZimbraSoap.GetSoapUrl(_configuration, _configuration.ZimbraServerAddress), pos, ZimbraFolder.GetFolderItemType(_folder.FolderType), searchQuery);
            }
            return _folder.ParseFolderInfo(_zimbraService, response, ZimbraFolder.GetFolderItemName(_folder.FolderType), ref more);
        }
        catch (Exception e)
        {
            // Any failure is logged and rethrown as a ZimbraExporterException carrying the
            // original message.
            string error = string.Format("There has been a error thrown when pulling a root folder - {0}", e.Message);
            _logger.Warn(e, error);
            throw new ZimbraExporterException(error);
        }
    }

    /// <summary>
    /// Save the acl for a folder
    /// </summary>
    /// <param name="calName">Calendar folder name</param>
    /// <param name="acls">list of ZimbraAcl objects</param>
    private void SaveFolderAcls(string calName, IEnumerable<ZimbraAcl> acls)
    {
        _logger.Debug("Saving Folder ACLs: {0}", calName);

        //create calendar
        var calendar = new InternalCalendar(_configuration, _userId)
        {
            UserId = _userId,
            Id = Guid.NewGuid().ToString(),
            Name = calName
        };
        SharedUser shared;
        foreach (ZimbraAcl acl in acls)
        {
            shared = new SharedUser()
            {
                EmailAddress = acl.UserId,
                SecurityMask = acl.Permission
            };
            _logger.Debug("{0}", shared);
            // Only ACL entries with a permission at or above RIGHTS_READ become shares; the others
            // are logged and dropped.
            if (acl.Permission >= InternalCalendar.RIGHTS_READ)
            {
                //save calendar share
                calendar.SharedUsers.Add(shared.ToString());
            }
        }
        // The calendar is saved once after the loop, even when no ACL qualified.
        calendar.Save();
    }
}
