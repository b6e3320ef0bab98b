using System;
using System.Collections;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using Independentsoft.Exchange;

/// <summary>
/// The last pass of MigrateAll: every distribution list created or found gets its members, the
/// contacts and lists the stored member records point to.
/// </summary>
internal sealed partial class ExchangeItemMigrator
{
    /// <summary>
    /// Lists with no stored members, or whose members were not migrated, are left unchanged. One
    /// list failing is logged and the others go on.
    /// </summary>
    private void AssignGroupMembers(IUserStatistics userStatistics, List<InternalGroupMember> membersToProcess)
    {
        if (membersToProcess.Count == 0)
        {
            return;
        }

        // A copy: the cache may change while the lists are updated.
        var lists = new List<DictionaryEntry>();
        foreach (DictionaryEntry entry in this.Resolver.GetDistributionListItems())
        {
            lists.Add(entry);
        }

        foreach (DictionaryEntry entry in lists)
        {
            if (entry.Value is not Item list || list.ItemId == null)
            {
                continue;
            }

            var groupId = entry.Key.ToString();
            var groupName = list.DisplayName ?? list.Subject;
            try
            {
                var groupMembers = this.FilterDistributionListMembership(membersToProcess, groupId, groupName);
                var memberItems = this.FilterGroupMembersForSettingMembership(groupMembers);
                if (memberItems.Count == 0)
                {
                    continue;
                }

                Logger.Debug("CalendarFinalizer:AssignGroupMembers - {0} members to [{1}]", memberItems.Count, groupName);
                this.Service.UpdateItem(new ItemChange(list.ItemId, ItemBodyBuilder.BuildItemProperties(memberItems)), 0);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex, "CalendarFinalizer:AssignGroupMembers - members of [{0}] not set: {1}", groupName, ex.Message);
            }
        }
    }
}
