using System;
using System.Text;
using MelveVia.Migrate.Migration.Core;

/// <summary>
/// The mail half of the item exporter: downloads the message in its MIME form, checks its date
/// against the configured range and hands it to the common post-processing.
/// </summary>
internal sealed partial class ScalixMessageExporter2
{
	/// <summary>The entry of the item's listing that holds the message as MIME.</summary>
	private const string MimeEntry = "message/rfc822";

	/// <summary>
	/// A failed download is retried recursively, as for appointments; the exception is rethrown
	/// once retryCount is above 4.
	/// </summary>
	private bool ValidateEmail(IUserStatistics currentUserStats, int retryCount)
	{
		string mimeContent;
		try
		{
			mimeContent = DownloadItem(MimeEntry);
		}
		catch (Exception ex)
		{
			if (retryCount > 4)
			{
				logger.Warn(ex, "Downloading message {0} failed, not retrying", _messageId);
				throw;
			}
			logger.Warn("Downloading message {0} failed, retrying: {1}", _messageId, ex.Message);
			return ValidateEmail(currentUserStats, retryCount + 1);
		}

		if (!base.EmailMessage.SetFromMimeBytes(Encoding.UTF8.GetBytes(mimeContent)))
		{
			return false;
		}
		if (!MailFilter.CheckMailDateIsInRange(_configuration, _messageId, base.EmailMessage.Subject, itemDate))
		{
			return false;
		}
		if (!CheckRequiredFields(base.EmailMessage, _configuration.ImportDomain, false))
		{
			return false;
		}
		PostProcessMessage(currentUserStats, _user);
		return true;
	}
}
