/*
 * Runs one message import attempt and retries itself on failure. ImportWithRetry stores the
 * incoming message in the inherited _emailMessage field. When attachment migration is off, it can
 * label the message and then strips its attachments. It then checks the required fields and
 * post-processes the message, and any exception leads to a recursive retry with a higher count.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using NLog;

/// <summary>
///     Archive Message Exporter
/// </summary>
internal sealed class MessageImporter : ItemExporterBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(MessageImporter));

    public MessageImporter(Configuration configuration, UserConfiguration user, string messageId, MessageType messageType) : base(configuration, user.ImportName)
    {
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
    }

    public void Dispose()
    {
        base.Dispose();
    }

    /// <summary>
    /// Returns false only when the required-field check fails; success returns true and exceptions
    /// either retry or propagate.
    /// </summary>
    public bool ImportWithRetry(IInternalMailMessage item, IUserStatistics status, int count)
    {
        try
        {
            var messageTypeName = MessageIdHelper.GetMessageTypeName(item.IsChat);

            Logger.Debug("===> Exporting {0} [{1}]", messageTypeName, _messageId);

            _emailMessage = item;
            _emailMessage.IsRead = item.IsRead;

            // Labelling happens only in the no-attachments branch, and only if a non-empty label
            // is configured.
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }

                _emailMessage.DropAttachments();
            }

            if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain))
            {
                return false;
            }

            PostProcessMessage(status, _user);

            return true;
        }
        catch (Exception ex)
        {
            // Oversized messages are never retried; for example, starting at count 0, attempts run
            // with counts 0 to 3 and the fourth rethrows.
            if (ex is MessageTooLargeException || count > 2)
            {
                Logger.Warn("<=== ERROR during export of [{0}]: {1}", _messageId, ex.Message);

                throw;
            }

            Logger.Warn("<=== WARNING during export of [{0}]: {1}. Retrying [{2}]", _messageId, ex.Message, count);

            // Exceptions from the recursive call propagate straight to the caller, since the retry
            // sits outside the try.
            return ImportWithRetry(item, status, count + 1);
        }
    }
}
