using System;
using System.Collections.Generic;
using System.Linq;
using Google.Apis.HangoutsChat.v1.Data;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Google.HangoutsApi;
using MelveVia.Migrate.Migration.Google.Import.Spaces;

namespace MelveVia.Migrate.Migration.Google.Export.Spaces;

// The half of the exporter that walks thread replies and a user's direct messages.
public partial class GoogleSpacesExporter
{
    /// <summary>
    /// Processes a top-level message, then the replies of its thread, newest first. Replies are
    /// built as thread replies so the importer can post them under their parent.
    /// </summary>
    private void ProcessMessageAndReplies(string spaceName, GoogleHangoutsServiceWrapper service,
        Dictionary<string, List<Message>> repliesByThread, Message message)
    {
        try
        {
            ProcessMessage(spaceName, service, message);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Unexpected error processing message {MessageName}", message.Name);
        }

        var threadName = message.Thread?.Name;
        if (string.IsNullOrEmpty(threadName) || !repliesByThread.TryGetValue(threadName, out var replies))
        {
            return;
        }

        foreach (var reply in replies)
        {
            try
            {
                ProcessMessage(spaceName, service, reply, true);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Unexpected error processing reply {MessageName} in thread {ThreadName}", reply.Name, threadName);
            }
        }
    }

    /// <summary>
    /// Exports the direct message spaces of the user named by the export name. The spaces are
    /// listed as the user, and each one is saved as its own internal space with its human members
    /// and the messages inside the chat date window.
    /// </summary>
    private void DirectMessageSpaceMigration()
    {
        Log.Debug("Processing direct message spaces");
        _statistics.UpdateStatus("Processing direct messages", MigrationState.Preparing);

        var userEmail = AsUserEmailHelper.ImportExportAsEmailAddress(_userConfiguration.ExportName, _configuration.ExportDomain, false);
        var service = new GoogleHangoutsServiceWrapper(_configuration, userEmail, true, false, false, false);

        List<Space> spaces;
        try
        {
            spaces = service.GetSpaces() ?? new List<Space>();
        }
        catch (Exception ex) when (IsGoogleChatDisabledException(ex))
        {
            // A user with Google Chat turned off has no direct messages to export.
            Log.Warn(ex, "Google Chat is turned off for {UserEmail}. No direct messages exported.", userEmail);
            return;
        }

        foreach (var space in spaces.Where(space => string.Equals(space.SpaceType, "DIRECT_MESSAGE")))
        {
            var spaceRecordId = GoogleSpacesHelper.BuildRecordId(space.Name, _importName);
            try
            {
                ItemResult.SaveOtherExportResult(_configuration, _statistics, spaceRecordId, _importName, $"Direct message: {space.Name}");
                _internalSpace = _internalObjectBuilder.BuildInternalSpace(space, spaceRecordId);

                var members = service.GetSpaceMembers(space.Name, "member.type != \"BOT\"") ?? new List<Membership>();
                foreach (var member in members.Where(member => string.Equals(member.Member?.Type, "HUMAN")))
                {
                    _internalSpace.Members.Add(_internalObjectBuilder.BuildInternalSpaceMember(member));
                }

                // The message page is reused for each space, so the previous space's messages are
                // cleared first.
                _spacePage.Clear();
                GetConversationMessages(space.Name, spaceRecordId, userEmail);
                _internalSpace.Save();

                _monitor?.CheckImport(spaceRecordId, 0L, _statistics, MessageType.Space);
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Failed to export direct message space {SpaceName}; continuing with the next one", space.Name);
            }
        }

        _monitor?.ProcessStoredIds(_statistics, MessageType.Space);
    }
}
