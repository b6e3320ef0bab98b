/*
 * Converts Google Chat API spaces, memberships and messages into the internal space, member and
 * message objects used by migration.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Google.Apis.HangoutsChat.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Export.Spaces;

public interface IGoogleSpacesInternalObjectBuilder
{
    InternalSpace BuildInternalSpace(Space space, string spaceId);
    InternalSpaceMember BuildInternalSpaceMember(Membership member);
    /// <summary>
    /// The caller supplies reactions and the source id separately from the message, and the
    /// database accessor can be left out because it defaults to null.
    /// </summary>
    InternalSpaceMessage BuildInternalSpaceMessage(Message message, bool isThreadReply, List<Reaction> reactions, string sourceId, IDbAccess dbAccessInternalSpaceMessage = null);
}
