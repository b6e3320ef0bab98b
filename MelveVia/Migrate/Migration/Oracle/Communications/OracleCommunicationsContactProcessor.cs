/*
 * Records export results for contacts, groups and group members through ItemResult, keyed by the
 * user's import name. SaveContact, SaveGroup and SaveGroupMember call Save on the item first and
 * write the result afterwards, so an exception from Save leaves no result for that item.
 * TrackFailure and TrackWarning write a result without saving anything.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    /// <summary>
    /// Records per-contact and per-group results for the vCard processor.
    /// </summary>
    public class OracleCommunicationsContactProcessor : IOracleCommunicationsContactProcessor
    {
        private IUserStatistics _userStatistics;
        private Configuration _configuration;
        /// <summary>
        /// Each method reads ImportName from this to key the result record it writes.
        /// </summary>
        private UserConfiguration _userConfiguration;

        public OracleCommunicationsContactProcessor(IUserStatistics userStatistics, Configuration configuration, UserConfiguration userConfiguration)
        {
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            _userStatistics = userStatistics;
            _configuration = configuration;
            _userConfiguration = userConfiguration;
        }

        public void SaveContact(InternalContact contact)
        {
            contact.Save();
            // Reached only after Save returns, so this success record follows a completed save.
            ItemResult.SaveContactExportResult(_configuration, _userStatistics, contact?.Id, _userConfiguration.ImportName, "Download contact : " + contact?.DisplayName);
        }
        
        public void TrackFailure(InternalContact contact, Exception ex)
        {
            // Nothing is saved here; only a result carrying the exception is written, with the
            // contact's id and display name when a contact is given.
            ItemResult.SaveContactExportResult(_configuration, _userStatistics, contact?.Id, _userConfiguration.ImportName, "Error Download contact : " + contact?.DisplayName, ex);
        }

        public void TrackWarning(InternalContact contact, string message)
        {
            // Warnings are recorded with code 501 and no exception, apart from successes and
            // failures.
            ItemResult.SaveContactExportResult(_configuration, _userStatistics, contact?.Id, _userConfiguration.ImportName, message, null, ItemResult.RESULT_WARNING);
        }

        public void SaveGroup(InternalGroup group)
        {
            // As with contacts, the group result is written only after Save returns.
            group.Save();
            ItemResult.SaveGroupExportResult(_configuration, _userStatistics, group?.Id, _userConfiguration.ImportName, "Group : " + group?.Name);
        }

        /// <summary>
        /// Members are always saved; with recordSuccessCount set to false only the result record is
        /// skipped.
        /// </summary>
        public void SaveGroupMember(InternalGroupMember groupMember, bool recordSuccessCount = true)
        {
            groupMember.Save();
            if (recordSuccessCount)
            {
                // The label uses the member's id, since no name is read from the member.
                ItemResult.SaveGroupMemberExportResult(_configuration, _userStatistics, groupMember?.Id, _userConfiguration.ImportName, "Group " + groupMember?.Id);
            }
        }
    }
}
