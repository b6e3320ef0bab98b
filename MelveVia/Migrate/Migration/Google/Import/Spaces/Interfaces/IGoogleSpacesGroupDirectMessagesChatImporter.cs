/*
 * Imports the messages of group direct message chats, given the ids that export produced.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using Google.Apis.HangoutsChat.v1.Data;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces.Interfaces;

public interface IGoogleSpacesGroupDirectMessagesChatImporter
{
    void ImportMessages(List<string> exportedIds);
}
