/*
 * Exporter base for a single file or folder item. It takes the user id from the user's import name
 * and picks Folder or Attachment as the message type from isFolder.
 */
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core;

public class FileExporterBase : ItemExporterBase
{
    public FileExporterBase(
        Configuration configuration,
        UserConfiguration user,
        string id,
        bool isFolder) : base(configuration, user.ImportName)
    {
        _user = user;
        _userId = user.ImportName;
        _messageId = id;
        _messageType = isFolder ? MessageType.Folder : MessageType.Attachment;
    }
}
