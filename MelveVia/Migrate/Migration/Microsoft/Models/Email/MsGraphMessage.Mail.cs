/*
 * Turns one Graph message and its folder into the stored mail message. The MIME content comes from
 * the first source present: the bytes, then the stream, then the temp file. If none is present, or
 * only headers are configured, the message is rebuilt from Graph's own fields. Folder flags are
 * set either way. Labels, colours and attachment handling are skipped entirely in headers-only
 * mode.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Models.Email;

public partial class MsGraphMessage
{
    /// <summary>
    /// The message to store for a Graph message: its MIME content when it was fetched (bytes,
    /// stream or temp file), else the header fields Graph gave; the configured extended
    /// properties; read, draft, sent, trash and inbox from the folder's hierarchy; its
    /// categories as labels (with the mailbox's colour where known); the folder's path as its
    /// folder name.
    /// </summary>
    internal static IInternalMailMessage CreateMailMessage(Configuration configuration, MsGraphMessage message,
        MsGraphMailFolder folder, MsGraphCategoryHelper categoryHelper, string id, string userId)
    {
        IInternalMailMessage msg = MailMessageFactory.Create(configuration, userId);
        msg.Id = id;
        // Without an Internet message id, the item id stands in, so the message id is only null if
        // the id is.
        msg.MessageId = message.InternetMessageId ?? id;
        msg.UserId = userId;

        ProcessMessageClassProperties(configuration, message, msg);

        byte[] mime = message.MimeContentBytes;
        if (mime == null && message.MimeStream != null)
        {
            using var buffer = new MemoryStream();
            // Rewinds the stream in case it was already read while fetching; without this, CopyTo
            // would copy only the bytes after the current position.
            message.MimeStream.Position = 0;
            message.MimeStream.CopyTo(buffer);
            mime = buffer.ToArray();
        }
        else if (mime == null && !string.IsNullOrEmpty(message.MimeTempFilePath) && File.Exists(message.MimeTempFilePath))
        {
            // Reached only when there are neither bytes nor a stream. A missing or nonexistent
            // path leaves mime null and leads to the header-field branch.
            mime = File.ReadAllBytes(message.MimeTempFilePath);
        }

        // When headers only are configured, even MIME that was fetched is ignored.
        if (mime != null && !configuration.MessageHeadersOnly)
        {
            msg.SetFromMimeBytes(mime);
        }
        else
        {
            msg.AddHeaderField("In-Reply-To", message.GetHeaderValue("In-Reply-To"));
            var priority = GetPriorityHeaderValue(message);
            if (!string.IsNullOrEmpty(priority))
            {
                msg.AddHeaderField("X-Priority", priority);
            }

            msg.FromAddress = message.GetSenderEmail();
            msg.FromName = message.GetSenderName();
            msg.Subject = message.Subject;
            // The date falls back from received to sent to the current time, always stored as UTC.
            msg.EmailDate = (message.ReceivedDateTime ?? message.SentDateTime ?? DateTimeOffset.UtcNow).UtcDateTime;
            foreach (var rec in message.ToRecipients ?? new List<Recipient>())
                msg.AddTo(rec.EmailAddress?.Name, rec.EmailAddress?.Address);
            foreach (var rec in message.CcRecipients ?? new List<Recipient>())
                msg.AddCC(rec.EmailAddress?.Name, rec.EmailAddress?.Address);
            foreach (var rec in message.BccRecipients ?? new List<Recipient>())
                msg.AddBcc(rec.EmailAddress?.Name, rec.EmailAddress?.Address);
        }

        msg.IsRead = message.IsRead == true;
        msg.IsDraft = message.IsDraft == true || folder?.IsInDraftsHierarchy == true;
        msg.IsSent = folder?.IsInSentItemsHierarchy == true;
        // Junk mail is stored as trash, since there is no separate spam flag here.
        msg.IsTrash = folder?.IsInDeletedItemsHierarchy == true || folder?.IsInJunkEmailHierarchy == true;
        msg.IsInbox = folder?.IsInInboxHierarchy == true;
        msg.IsArchive = folder?.IsInArchiveHierarchy == true;
        // High importance sets the flag; Graph's own flag status is not read.
        msg.IsFlagged = message.Importance == global::Microsoft.Graph.Models.Importance.High;
        // A well-known mail folder is named by itself; any other folder by its path.
        msg.FolderName = folder == null ? null : IsMailFolder(folder.WellKnownType) || string.IsNullOrEmpty(folder.FullPath) ? folder.Name : folder.FullPath;

        if (!configuration.MessageHeadersOnly)
        {
            foreach (var label in message.Categories ?? new List<string>())
            {
                msg.AddLabel(label);
                // Every category becomes a label. A coloured category is added only when the
                // mailbox's category helper has an entry under that exact name.
                if (categoryHelper?.Categories != null && categoryHelper.Categories.TryGetValue(label, out var category))
                {
                    // The colour index is the numeric value of the category's colour enum.
                    msg.Categories.Add(new ColoredCategory { Name = label, ColorIndex = (int)category.Color });
                }
            }

            // Without attachment migration, attachments are removed. If configured, the message
            // also gets a label that marks it as changed.
            if (!configuration.MigrateAttachments)
            {
                if (configuration.LabelModifiedMessages && !string.IsNullOrEmpty(configuration.ModifiedMessagesLabel))
                {
                    msg.AddLabel(configuration.ModifiedMessagesLabel);
                }

                msg.DropAttachments();
            }
        }

        return msg;
    }
}
