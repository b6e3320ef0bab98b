/*
 * Declares an importer that builds an InternalO365Group from an InternalSystemGroup and imports
 * team channel messages, exposing a string-to-string Channels map read-only.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MicrosoftTeamChannelMessageArgs = MelveVia.Migrate.Migration.Microsoft.Models.Args.MicrosoftTeamChannelMessageArgs;

namespace MelveVia.Migrate.Migration.Microsoft.Interfaces
{
    public interface IO365GroupImporter
    {
        Dictionary<string, string> Channels { get; }
        InternalO365Group ProcessGroup(InternalSystemGroup internalSystemGroup);
        void ProcessTeamChannelMessages(MicrosoftTeamChannelMessageArgs microsoftTeamChannelMessagesArgs);
    }
}
