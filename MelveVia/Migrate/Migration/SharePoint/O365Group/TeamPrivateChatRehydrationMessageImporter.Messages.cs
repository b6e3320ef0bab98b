using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

public partial class TeamPrivateChatRehydrationMessageImporter
{
    /// <summary>
    /// Posts the chat's last messages, built into parts of at most the message size limit, into
    /// the destination chat, then records the chat as imported.
    /// </summary>
    private void CreateRehydrationChatMessage(InternalPrivateChatRehydrationMessage internalRehydrationMessage, string chatId, bool saveHistory)
    {
        var parts = teamsMessageBuilder.BuildPrivateChatRehydrationMessageImport(internalObjectLoader, internalRehydrationMessage.Id,
            internalRehydrationMessage.MessageIDs, internalRehydrationMessage.EmailFolderName ?? string.Empty,
            configurationResolver.Configuration, userId, graphService.Users.AllUsers, TeamMessageBuilder.MAX_MESSAGE_SIZE_BYTES);

        foreach (var part in parts)
        {
            graphService.Chats.CreateChatMessage(chatId, part, BodyType.Html);
        }

        UpdateImportStatus(internalRehydrationMessage, $"Rehydrated {parts.Count} message parts into chat {chatId}", saveHistory);
    }

    /// <summary>
    /// Records the rehydration message as imported with the given details, so a later run does not
    /// take it up again; without saveHistory it is only logged.
    /// </summary>
    private void UpdateImportStatus(InternalPrivateChatRehydrationMessage internalRehydrationMessage, string details, bool saveHistory)
    {
        logger.Trace("Rehydration message {0} done: {1}", internalRehydrationMessage.Id, details);
        if (saveHistory)
        {
            ItemResult.SaveChatMessageImportResult(configurationResolver.Configuration, userStatistics, internalRehydrationMessage.Id, userId, details, null, ItemResult.RESULT_SUCCESS);
        }
    }
}
