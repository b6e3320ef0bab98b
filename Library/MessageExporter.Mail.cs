using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS;

internal sealed partial class MessageExporter
{
    /// <summary>
    /// Builds the message to store from an Exchange message. A failure is tried again up to three
    /// times; an oversized message, or the fourth failure, is thrown on.
    /// </summary>
    public bool MakeWsMailItemFromExchangeItem(Independentsoft.Exchange.Message message, IUserStatistics stats, int retryCount, bool fromAttachment, FailedItemRetry failedItem)
    {
        try
        {
            logger.Debug("Migrate Start messageId= {0}", _messageId);
            ConvertEmail(message, stats, fromAttachment);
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
            return MakeWsMailItemFromExchangeItem(message, stats, retryCount + 1, fromAttachment, failedItem);
        }
    }

    /// <summary>
    /// Maps the message (ExchangeItemMapper.CreateMailMessage), marks a flagged one as a task
    /// (ApplyTaskFlags) and post-processes it.
    /// </summary>
    public void ConvertEmail(Independentsoft.Exchange.Message message, IUserStatistics stats, bool fromAttachment = false)
    {
        _emailMessage = ExchangeItemMapper.CreateMailMessage(_configuration, message, _folder, _categoryManager, _messageId, _userId, false);
        if (message.FlagStatus is Independentsoft.Exchange.FlagStatus.Flagged or Independentsoft.Exchange.FlagStatus.Complete)
        {
            ApplyTaskFlags(message, stats);
        }

        PostProcessMessage(stats, _user, fromAttachment);
    }
}
