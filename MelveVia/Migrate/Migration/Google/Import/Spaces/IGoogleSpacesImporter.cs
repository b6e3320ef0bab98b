/*
 * Declares the space import steps: rehydrating exported spaces, importing exported direct-message
 * spaces as group chats, importing messages into a channel, and initializing and finalizing a
 * space import for a group.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    public interface IGoogleSpacesImporter
    {
        void ImportGoogleSpacesRehydration(List<string> exportedIds);
        void ImportDirectMessageSpacesAsGroupChat(List<string> exportedIds);
        void ImportSpaceMessages(string channelId, bool isPrivate, List<string> exportedChatMessageIds);
        void InitializeSpaceImport(InternalO365Group group);
        void FinalizeSpaceImport(InternalO365Group group);
    }
}
