using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Google;

// The mail half of the Gmail item exporter. GmailExporter calls it for each downloaded message.
internal sealed partial class GoogleAppointmentExporter
{
	/// <summary>
	/// Takes a downloaded message as this record's email. Gmail system labels become the message
	/// flags (UNREAD clears IsRead, STARRED sets IsFlagged, a message without INBOX is archived),
	/// and the remaining label names are kept as the message's labels. Chat messages are marked as
	/// chats. Returns false when the message lacks the fields an export needs.
	/// </summary>
	public bool SetDataFromMailMessage(IInternalMailMessage message, List<string> labels, IUserStatistics statistics, MailProcessingMode mode)
	{
		if (message == null)
		{
			return false;
		}

		labels ??= new List<string>();
		bool Has(string name) => labels.Contains(name, StringComparer.OrdinalIgnoreCase);

		message.UserId = _userId;
		message.IsChat = mode == MailProcessingMode.Chat || Has("CHAT");
		message.IsRead = !Has("UNREAD");
		message.IsFlagged = Has("STARRED");
		message.IsImportant = Has("IMPORTANT");
		message.IsInbox = Has("INBOX");
		message.IsSent = Has("SENT");
		message.IsDraft = Has("DRAFT");
		message.IsTrash = Has("TRASH");
		message.IsSpam = Has("SPAM");
		message.IsArchive = !message.IsInbox && !message.IsSent && !message.IsDraft && !message.IsTrash && !message.IsSpam;
		message.Labels = labels
			.Where(label => !string.IsNullOrWhiteSpace(label))
			.Where(label => !GmailLabelsManager.ReservedLabelNames.Contains(label, StringComparer.OrdinalIgnoreCase))
			.Distinct(StringComparer.OrdinalIgnoreCase)
			.ToList();

		EmailMessage = message;
		PostProcessMessage(statistics, _user);
		return CheckRequiredFields(message, _configuration.ExportDomain, false);
	}
}
