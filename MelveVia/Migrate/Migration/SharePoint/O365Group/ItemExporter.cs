using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using InternalChatMessage = global::MelveVia.Migrate.Migration.Core.InternalObjects.InternalChatMessage;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group;

/// <summary>
/// Exports one Teams channel or chat message of an Office 365 group: as the mail message it was
/// converted to (saved by Save like any exported mail), or as a chat message record.
/// </summary>
public class ItemExporter : ItemExporterBase
{
    public ItemExporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType)
        : base(configuration, user.ImportName)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = user.ImportName;
    }

    /// <summary>
    /// Takes the converted message as this item's mail, so that Save writes it with its RFC 822
    /// content; false when there is no message.
    /// </summary>
    public bool ExportAsInternalMailMessage(IInternalMailMessage internalMail, IUserStatistics statistics)
    {
        if (internalMail == null)
        {
            return false;
        }

        _userStatistics = statistics ?? _userStatistics;
        _emailMessage = internalMail;
        _messageType = MessageType.Mail;
        return true;
    }

    /// <summary>
    /// Saves the chat message record; true when it was written.
    /// </summary>
    public bool ExportO365GroupChatMessage(InternalChatMessage internalChatMessage, IUserStatistics statistics)
    {
        if (internalChatMessage == null)
        {
            return false;
        }

        _userStatistics = statistics ?? _userStatistics;
        _messageType = MessageType.ChatMessage;
        return internalChatMessage.Save();
    }
}
