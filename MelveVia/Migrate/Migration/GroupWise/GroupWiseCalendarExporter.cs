/*
 * Exports a GroupWise user's calendar folders into InternalCalendar records and saves each one.
 * Export first saves the given calendar, then, if asked, every folder under it. Each record's Id
 * is a slash-separated path built by GetFullName. Its SharedUsers come from GetSharedUsers, which
 * reads account-wide rights or per-folder rights depending on the folder's ObjType. Every COM
 * object taken from a collection is released in a finally block, so release happens even when an
 * item is skipped or an exception escapes.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using Interop.GroupwareTypeLibrary;

namespace MelveVia.Migrate.Migration.GroupWise
{
    /// <summary>
    /// One instance serves one calendar folder and one user, so Export and the rights helpers all
    /// read the fields set by the constructor.
    /// </summary>
    internal class GroupWiseCalendarExporter
    {
        private Folder6 _calendar;
        private string _userId;
        /// <summary>
        /// Only decides whether the first saved record is named InternalCalendar.MAIN_CALENDAR or
        /// after the folder.
        /// </summary>
        private CalendarType _calendarType;
        private Configuration _configuration;
        public GroupWiseCalendarExporter(Configuration configuration, Folder6 caldendar, string userId, CalendarType calendarType)
        {
            _configuration = configuration;
            _calendar = caldendar;
            _userId = userId;
            _calendarType = calendarType;
        }

        /// <summary>
        /// Get the full name of a folder INCLUDING the PARENT
        /// </summary>
        private string GetFullName(Folder6 folder)
        {
            // The result starts with the user id and joins the collected names with "/", with no
            // trailing delimiter.
            var value = "";
            List<string> folderNames = new List<string>();
            // The folder's own name sits at index 0, and parent names are appended after it, so
            // the reversed loop below puts it last.
            folderNames.Add(folder.Name);


            Action<Folder6> action = delegate (Folder6 parentFolder)
            {
                // Only parents whose ObjType equals 6 contribute a path segment; other ancestors
                // are left out of the name.
                if (parentFolder.ObjType == (FolderTypeConstants)6)
                {
                    folderNames.Add(parentFolder.Name);
                }
            };

            GroupWiseFolderUtil.CollectParentFolderNames(folder, action);

            var del = "/";
            value += _userId + del;

            // Walks the list backwards so the name appended last comes first. With user "u1" and
            // folderNames ["Sub", "Cal"], the result is "u1/Cal/Sub".
            for (int c = folderNames.Count - 1; c >= 0; c--)
            {
                // Clearing the delimiter before the final name keeps the path from ending in "/".
                // With no parents the result is just "u1/Sub".
                if (c == 0)
                {
                    del = "";
                }

                value += folderNames[c] + del;
            }

            return value;
        }

        /// <summary>
        /// Saves the record for _calendar before anything else. When allCalendars is true, each
        /// folder in _calendar.AllFolders then gets its own saved record. An exception inside the
        /// sub-folder loop is not caught here; it propagates after the current item and the
        /// collection are released.
        /// </summary>
        public void Export(bool allCalendars, Account8 account)
        {
            var internalCalendar = new InternalCalendar(_configuration, _userId);
            internalCalendar.Id = GetFullName(_calendar);
            _logger.Debug("Processing calendar (not appointments) {CalendarId}", internalCalendar.Id);
            internalCalendar.UserId = _userId;

            // Only the TypeMain calendar gets the fixed MAIN_CALENDAR name; any other type keeps
            // its GroupWise folder name.
            if (_calendarType == CalendarType.TypeMain)
            {
                internalCalendar.Name = InternalCalendar.MAIN_CALENDAR;
            }
            else
            {
                internalCalendar.Name = _calendar.Name;
            }

            // GetSharedUsers never throws and returns an empty list on failure, so the record is
            // still saved without shares.
            foreach(var su in GetSharedUsers(_calendar, account))
            {
                internalCalendar.SharedUsers.Add(su);
            }
            internalCalendar.Save();

            if (allCalendars)
            {
                Folders folders = null;
                try
                {
                    folders = _calendar.AllFolders;
                    // The COM collection is 1-based, so indexes run from 1 through Count
                    // inclusive.
                    for (int x = 1; x < folders.Count + 1; x++)
                    {
                        Folder6 calendar = (Folder6)folders.Item(x);
                        try
                        {
                            // Folders whose Shared value is 2 are skipped unless
                            // MigrateSharedCalendars is set. The finally block still releases the
                            // item after the continue.
                            if (calendar.Shared == (SharedFolderConstants)2 && !_configuration.MigrateSharedCalendars)
                            {
                                _logger.Debug("Calendar {SubCalendarName} is incoming shared folder and will not be migrated", calendar.Name);
                                continue;
                            }

                            var internalCal = new InternalCalendar(_configuration, _userId);
                            internalCal.Id = GetFullName(calendar);
                            _logger.Debug("Processing calendar (not appointments) {CalId}", internalCal.Id);

                            internalCal.UserId = _userId;
                            internalCal.Name = calendar.Name;
                            foreach (var su in GetSharedUsers(calendar, account))
                            {
                                internalCal.SharedUsers.Add(su);
                            }
                            internalCal.Save();
                        }
                        finally
                        {
                            // Releasing each item as it is finished keeps COM references from
                            // piling up over large folder trees.
                            ComObjectReleaseUtil.Release(ref calendar);
                        }
                    }
                }
                finally
                {
                    ComObjectReleaseUtil.Release(ref folders);
                }
            }
        }


        /// <summary>
        /// The default GroupWise "Calendar" contains ACL entries stored under Windows Prompt per user.
        /// The others (sub calendars) have them the Address.
        /// </summary>
        /// <param name="calendar">Folder/Cal</param>
        /// <returns>All shared users in their format</returns>
        private List<string> GetSharedUsers(Folder6 calendar, Account8 account)
        {
            // Any exception while reading rights is turned into a warning and an empty list.
            // Entries already collected for this folder are discarded, not returned partially.
            try
            {
                var sharedUsers = new List<string>();

                // With ACL migration switched off, no COM rights objects are touched at all.
                if (!_configuration.MigrateCalendarACLs)
                {
                    return sharedUsers;
                }

                // ObjType 6 selects the account-level rights in place of the folder's own
                // FolderRights.
                if (calendar.ObjType == (FolderTypeConstants)6)
                {
                    // primary calendar, different call structure: https://www.novell.com/documentation/gw8_develop/gw8_develop/data/hle6algu.html
                    GetPrimaryCalendarRights(account, ref sharedUsers);
                }
                else
                {
                    GetSecondaryCalendarRights(calendar, ref sharedUsers);
                }

                return sharedUsers;
            }
            catch (Exception ex)
            {
                // Null pointer when accessing the rights or address
                _logger.Warn("Unable to obtain shared users. {ExMessage}", ex.Message);
                return new List<string>();
            }
        }

        /// <summary>
        /// Builds entries from the account's AccountRights, keeping only those that grant reading
        /// or writing appointments. Write access maps to READ, ADD, DELETE and EDIT together;
        /// read-only access maps to READ alone. Each address must resolve through
        /// GroupWiseUserResolver.GetDelegate, and the resolved value is stored instead of the raw
        /// email address.
        /// </summary>
        private void GetPrimaryCalendarRights(Account8 account, ref List<string> sharedUsers)
        {
            AccountRightsCollection collection = null;
            try
            {
                collection = account.AccountRights;
                _logger.Debug("Got AccountRightsCollection");

                // A null collection means no shares; the early return still runs the finally
                // block, and releasing null is left to ComObjectReleaseUtil.
                if (collection is null)
                {
                    _logger.Warn("AccountRightsCollection is null");
                    return;
                }

                _logger.Debug("Iterating AccountRightsCollection with count of: {AccountRightsCount}", collection.Count);

                for (int c = 1; c < collection.Count + 1; c++)
                {
                    AccountRights right = null;
                    try
                    {
                        right = collection.Item(c);

                        // Null slots are skipped; the finally block still runs for them.
                        if (right is null)
                        {
                            continue;
                        }
                        
                        if (right.WriteAppointments || right.ReadAppointments)
                        {
                            var internalRights = InternalCalendar.RIGHTS_READ;
                            if (right.WriteAppointments)
                            {
                                internalRights |= InternalCalendar.RIGHTS_ADD; // create is not a value in itself even though it is in the form. Instead it's the same as Add in GroupWise explorer
                                internalRights |= InternalCalendar.RIGHTS_DELETE;
                                internalRights |= InternalCalendar.RIGHTS_EDIT;
                            }

                            string HEX16Address = null;
                            // Entries whose address cannot be resolved are logged and dropped, so
                            // one bad delegate does not stop the rest.
                            if (GroupWiseUserResolver.GetDelegate(_configuration, right.Address.EmailAddress, ref HEX16Address))
                            {
                                var su = new SharedUser()
                                {
                                    EmailAddress = HEX16Address,
                                    SecurityMask = internalRights
                                };
                                _logger.Debug("Final main calendar shared user entry is {Su}", su);
                                // The list holds SharedUser.ToString() text, not SharedUser
                                // objects, so the saved format depends on that override.
                                sharedUsers.Add(su.ToString());
                            }
                            else
                            {
                                _logger.Warn("Unable to resolve shared calendar user: {RightsAddressEmailAddress}", right.Address.EmailAddress);
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref right);
                    }
                }
                
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref collection);
            }
        }

        /// <summary>
        /// Builds entries from the folder's FolderRights. Each flag maps on its own: AllowAdd gives
        /// ADD, AllowDelete gives DELETE and AllowModify gives EDIT, always on top of READ. For
        /// example, Add and Modify without Delete give READ|ADD|EDIT. Addresses are used as they
        /// are, with no resolver lookup.
        /// </summary>
        private void GetSecondaryCalendarRights(Folder6 calendar, ref List<string> sharedUsers)
        {
            FolderRightsCollection rights = null;
            try
            {
                rights = calendar.FolderRights;
                _logger.Debug("Processing {FolderRightsCount} shared users for calendar", rights.Count);

                // Same 1-based COM indexing as in Export.
                for (int c = 1; c < rights.Count + 1; c++)
                {
                    FolderRights right = null;
                    try
                    {
                        right = rights.Item(c);
                        _logger.Debug("Obtained FolderRights item at pos {I}", c);
                        _logger.Debug("Bitmask {RightsBitMask}", right.BitMask);

                        // Entries without an address object produce nothing, not even the "Unable
                        // to locate address" log.
                        if (right != null && right.Address != null)
                        {
                            _logger.Debug("Shared user email type is {RightsAddressEmailType}", right.Address.EmailType);
                            _logger.Debug("Shared user is {RightsAddressEmailAddress}", right.Address.EmailAddress);

                            // Only non-empty addresses that pass StringUtil.IsValidEmail become
                            // entries; any other form is logged at debug level and skipped.
                            if (!String.IsNullOrEmpty(right.Address.EmailAddress) && StringUtil.IsValidEmail(right.Address.EmailAddress))
                            {
                                var internalRights = InternalCalendar.RIGHTS_READ; // if it's shared, it's always readable
                                if (right.AllowAdd)
                                {
                                    internalRights |= InternalCalendar.RIGHTS_ADD;
                                }

                                if (right.AllowDelete)
                                {
                                    internalRights |= InternalCalendar.RIGHTS_DELETE;
                                }

                                if (right.AllowModify)
                                {
                                    internalRights |= InternalCalendar.RIGHTS_EDIT;
                                }

                                var su = new SharedUser()
                                {
                                    EmailAddress = right.Address.EmailAddress,
                                    SecurityMask = internalRights
                                };
                                _logger.Debug("Final shared user entry is {Su}", su);
                                sharedUsers.Add(su.ToString());
                            }
                            else
                            {
                                _logger.Debug("Unable to locate address for entry");
                            }
                        }
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release(ref right);
                    }
                }
            }
            finally
            {
                ComObjectReleaseUtil.Release(ref rights);
            }
        }

        /// <summary>
        /// A single named logger is shared by all instances.
        /// </summary>
        private static Logger _logger = LogManager.GetLogger("GroupWiseCalendarExporter");
    }
}
