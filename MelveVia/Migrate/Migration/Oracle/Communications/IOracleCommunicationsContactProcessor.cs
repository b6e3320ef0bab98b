/*
 * Declares how contacts, groups and group members are saved, and how a contact's failures (with an
 * exception) and warnings (with a message) are tracked.
 */
using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public interface IOracleCommunicationsContactProcessor
    {
        void SaveContact(InternalContact contact);

        void TrackFailure(InternalContact contact, Exception ex);

        void TrackWarning(InternalContact contact, string message);

        void SaveGroup(InternalGroup group);

        /// <summary>
        /// Success counting stays on unless false is passed.
        /// </summary>
        void SaveGroupMember(InternalGroupMember group, bool recordSuccessCount = true);
    }
}
