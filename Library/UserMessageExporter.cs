/*
 * Per-message exporter that stores the message id, message type and user for one exported item.
 * Its base is built from the configuration and the user's import name, and disposing it hands off
 * to the base.
 */
using System;
using MelveVia.Migrate.Common;
using NLog;
using MelveVia.Migrate.Migration.Core;

internal sealed partial class UserMessageExporter : ItemExporterBase, IDisposable
{
    static readonly Logger _logger = LogManager.GetLogger(nameof(UserMessageExporter));
    string _messageId;
    MessageType _messageType;
    UserConfiguration _user;
    string _userId;
    public UserMessageExporter(Configuration config, UserConfiguration user, string messageId, MessageType messageType)
        : base(config, user.ImportName)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
    }
    /// <summary>
    /// Hides the base Dispose with new, so the using statement disposes through this type and still
    /// reaches the base.
    /// </summary>
    public new void Dispose()
    {
        base.Dispose();
    }
}
