using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using Microsoft.Graph.Models;

internal sealed partial class ItemExporter
{
    /// <summary>
    /// Builds the message to store from the Graph message and its MIME content, marks a flagged
    /// message as a task (SetCalendarTask), and post-processes it. A failure is tried again up to
    /// three times; an oversized message, or the fourth failure, is thrown on.
    /// </summary>
    public bool ProcessMailMessageMime(MsGraphMessage message, IUserStatistics statistics, int retryCount, bool fromAttachment, FailedItemRetry failedItem)
    {
        try
        {
            logger.Debug("Migrate Start messageId= {0}", _messageId);
            _emailMessage = MsGraphMessage.CreateMailMessage(_configuration, message, _folder, _categoryHelper, _messageId, _userId);

            if (message.Flag?.FlagStatus is FollowupFlagStatus.Flagged or FollowupFlagStatus.Complete)
            {
                SetCalendarTask(message, statistics);
            }

            PostProcessMessage(statistics, _user, fromAttachment);
            return true;
        }
        catch (Exception ex)
        {
            if (ex is MessageTooLargeException || retryCount > 2)
            {
                logger.Warn("Non-recoverable dump of ItemId={0}: {1}", _messageId, ex.Message);
                throw;
            }

            logger.Warn("Recoverable dump of ItemId={0}: {1}", _messageId, ex.Message);
            return ProcessMailMessageMime(message, statistics, retryCount + 1, fromAttachment, failedItem);
        }
    }
}
