/*
 * Declares turning a scanned system group into a Microsoft 365 group, posting team channel
 * messages, and a string-to-string channel map.
 */
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public interface IO365GroupImporter
    {
        Dictionary<string, string> Channels { get; }
        InternalO365Group ProcessGroup(InternalSystemGroup internalSystemGroup);
        void ProcessTeamChannelMessages(MicrosoftTeamChannelMessageArgs microsoftTeamChannelMessagesArgs);
    }
}
