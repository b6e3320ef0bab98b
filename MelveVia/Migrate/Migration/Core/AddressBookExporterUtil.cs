/*
 * Turns an address book into an exported contact group and adds members to it.
 * SaveAddressBookContactGroup derives a fixed id from the name and user and skips books that
 * already have a migration history result. Otherwise it saves the group and an export result.
 * AddAddressBookGroupMember then links contacts to the returned group. Failures in either method
 * are logged as warnings rather than thrown.
 */
using System;
using MelveVia.Migrate.Common.DI;
using NLog;

namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;

    public class AddressBookExporterUtil
    {
        private static readonly Logger Logger = LogManager.GetLogger(el.azs(266285461));
        
        /// <summary>
        /// The same name and user always give the same id, which is what lets the history check
        /// recognise a book exported before.
        /// </summary>
        public static string GetAddressBookId(string name, string userId)
        {
            return string.Format(el.azs(266285431), name, userId);
        }

        /// <summary>
        /// Returns the saved group, or null when the book was already migrated or an exception
        /// occurred.
        /// </summary>
        public static InternalGroup SaveAddressBookContactGroup(Configuration configuration, IUserStatistics statistics, string name, string userId)
        {
            string id = GetAddressBookId(name, userId);
            try
            {
                if (!DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(configuration, userId, id))
                {
                    
                    InternalGroup group = new InternalGroup(configuration, userId)
                    {
                        UserId = userId,
                        Id = id,
                        Name = name,
                        AddressBook = name
                    };

                    group.Save();

                    ItemResultExport result = new ItemResultExport(configuration, userId)
                    {
                        Id = group.Id,
                        Details = string.Format(el.azs(266285318), name),
                        UserId = userId,
                        DetailedType = MessageType.Group.ToString()
                    };
                    result.Save(true);
                    // Counted only after both the group and its export result have been saved.
                    statistics.GroupExportSuccess++;
                    return group;
                }
                Logger.Debug(el.azs(266285421), id);
                // Records an already-migrated result instead of creating the group again.
                ItemResult.SaveAlreadyMigratedResult(configuration, statistics, id, userId, MessageType.Group, true, true, el.azs(266285359));
                return null;

            }
            catch (Exception ex)
            {
                // An exception after group.Save leaves that group stored but still returns null,
                // so no members are added and no success is counted.
                Logger.Warn(ex, el.azs(266285303), name);
                return null;
            }
        }
        
        public static void AddAddressBookGroupMember(
            Configuration configuration,
            IUserStatistics statistics,
            InternalGroup group,
            string id,
            string userId)
        {
            // A null group, as returned for skipped or failed books, makes this a silent no-op.
            if (group != null)
            {
                try
                {
                    InternalGroupMember member = new InternalGroupMember(configuration, userId)
                    {
                        UserId = userId,
                        GroupId = group.Id,
                        GroupName = group.Name,
                        IsGroup = false,
                        MemberId = id
                    };
                    member.Save();
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, el.azs(266285230));
                }
            }
        }
    }
}
