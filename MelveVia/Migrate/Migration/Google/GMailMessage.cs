/*
 * Converts an internal mail message into a Google Apps migration entry. CreateMessage picks Gmail
 * system properties and labels from the configuration and the message's flags and folder, then
 * attaches the message's data stream and its RFC 822 body encoded as base64. In deprovisioning
 * mode the normal folder and flag logic is skipped, and ApplyDeprovisioningLabels nests the labels
 * under a configured prefix through MapStandardMailLabel and BuildDeprovisioningLabel. Each
 * instance holds the entry and a Stream, which Dispose releases, so callers dispose it once the
 * import is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using Google.GData.Apps.Migration;
using Google.GData.Extensions.Apps;

namespace MelveVia.Migrate.Migration.Google
{
	public class GMailMessage : ImportMessageBase, IDisposable
	{
		private string _detail;
		private string _rfc822MessageId;
		private string _subject;
		private DateTime? _emailDate;
		private MailItemEntry _mailItem;
		private Stream _dataStream;

		/// <summary>
		/// Used by the object initializer in CreateMessage, which sets Guid afterwards and
		/// MessageSize near the end.
		/// </summary>
		private GMailMessage()
		{
		}

		public GMailMessage(string guid, int size)
			: base(guid, size)
		{
		}

		/// <summary>
		/// The stream is the only member disposed; the entry is simply dropped.
		/// </summary>
		public void Dispose()
		{
			if (MailItem != null)
			{
				MailItem = null;
			}

			if (DataStream != null)
			{
				DataStream.Dispose();
			}
		}

		public string Detail { get { return _detail; } set { _detail = value; } }
		public string Rfc822MessageId { get { return _rfc822MessageId; } set { _rfc822MessageId = value; } }
		public string Subject { get { return _subject; } set { _subject = value; } }
		public DateTime? EmailDate { get { return _emailDate; } set { _emailDate = value; } }
		public MailItemEntry MailItem { get { return _mailItem; } set { _mailItem = value; } }
		public Stream DataStream { get { return _dataStream; } set { _dataStream = value; } }

        /// <summary>
        /// Builds a GMailMessage from an internal mail message.
        /// It centralizes logic around labels, STARRED/UNREAD properties
        /// and the INBOX/SENT/DRAFT/TRASH properties.
        /// </summary>
        public static GMailMessage CreateMessage(Configuration configuration, UserConfiguration user, IInternalMailMessage message, bool groupMigration)
		{
			var gmailMessage = new GMailMessage
			{
				Guid = message.Id,
				MailItem = new MailItemEntry(),
				Detail = $"Date: {message.EmailDate}, Subject: {message.InternalSubject}"
			};
			// Set only for Zimbra or iCloud non-chat messages that carry no labels, and acted on
			// after all folder and message labels have been added.
			var needsFallbackLabel = false;

			// The branches exclude each other in this order, so in deprovisioning or
			// archive-structure mode no INBOX, SENT, DRAFT or TRASH property is ever set.
			if (configuration.IsDeprovisioningMode)
			{
				ApplyDeprovisioningLabels(configuration, message, gmailMessage);
			}
			else if (configuration.ArchiveFolderStructure)
			{
				// The full path replaces the folder name, and because ArchiveFolderStructure rules
				// out the first two label branches below, it is later added whole as a single
				// label.
				message.FolderName = ItemExporterBase.GetFullFolderName(configuration, user, message);
			}
			else if (message.IsRecoverableItem)
			{
				if (!string.IsNullOrEmpty(configuration.ExchangeWsRecoverableMailItemsLabel))
				{
					if (string.IsNullOrEmpty(message.FolderName))
					{
						message.FolderName = configuration.ExchangeWsRecoverableMailItemsLabel;
					}
					else
					{
						// With a label of "Recoverable" and a folder of "Deletions", the folder
						// name becomes "Recoverable/Deletions".
						message.FolderName = configuration.ExchangeWsRecoverableMailItemsLabel + "/" + message.FolderName;
					}
				}
			}
			else if (message.IsInbox)
			{
				// INBOX is set only when inbox mail is not being archived and either subfolder
				// labels are wanted or the message sits in the inbox root with no folder name.
				if (!configuration.ArchiveInboxEmail &&
					(configuration.InboxSubFolderLabels || string.IsNullOrEmpty(message.FolderName)))
				{
					gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.INBOX);
				}
			}
			else if (message.IsSent)
			{
				gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.SENT);
			}
			else if (message.IsDraft)
			{
				gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.DRAFT);
			}
			else if (message.IsTrash)
			{
				gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.TRASH);
			}
			else if (!message.IsChat)
			{
				if (configuration.MigrationPlatform == MigrationPlatformExport.Zimbra ||
					configuration.MigrationPlatform == MigrationPlatformExport.ICloud)
				{
					// Nothing in this method has added a label before this point, so the decision
					// effectively rests on message.Labels.
					var hasLabel = gmailMessage.MailItem.Labels.Any();
					if (!hasLabel)
					{
						hasLabel = message.Labels.Any();

						if (!hasLabel)
						{
							if (!message.IsChat)
								needsFallbackLabel = true;
						}
					}
				}
			}

			if (!configuration.IsDeprovisioningMode)
			{
				if (!string.IsNullOrEmpty(message.FolderName))
				{
					// FolderName may list several folders joined by '^', and each one yields
					// labels; "Inbox/Projects^Archive" gives the parts "Inbox/Projects" and
					// "Archive".
					var split = message.FolderName.Split(new[] { '^' }, StringSplitOptions.RemoveEmptyEntries);
					var labelsAppliedForFolder = new HashSet<string>(StringComparer.Ordinal);
					foreach (var part in split.Where(p => !string.IsNullOrEmpty(p)))
					{
						var folder = SafeFileUtils.SanitiseFolderNameSpaces(part);
						if (configuration.ExplodeLabels && !configuration.ArchiveFolderStructure)
						{
							// Each path segment becomes its own label, so "Work/Clients/Work"
							// yields "Work" and "Clients"; explodedLabelsList removes repeats
							// within one part only, so a segment found in two parts is added
							// twice.
							var explodedLabels = folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
							var explodedLabelsList = new List<string>();
							foreach (var explodedLabel in explodedLabels)
							{
								if (!string.IsNullOrEmpty(explodedLabel) && !explodedLabelsList.Contains(explodedLabel))
								{
									gmailMessage.MailItem.Labels.Add(new LabelElement(explodedLabel));
									explodedLabelsList.Add(explodedLabel);
								}
							}
						}
						else if (!configuration.CreateAllFolderLabels && !configuration.ArchiveFolderStructure && !message.IsRecoverableItem)
						{
							// Only the top segment is used, and labelsAppliedForFolder removes
							// repeats across parts, so "Inbox/Projects^Inbox/Old" yields the
							// single label "Inbox".
							var label = folder.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).FirstOrDefault(l => !string.IsNullOrEmpty(l));
							if (!string.IsNullOrEmpty(label) && labelsAppliedForFolder.Add(label))
							{
								gmailMessage.MailItem.Labels.Add(new LabelElement(label));
							}
						}
						else
						{
							// Reached for CreateAllFolderLabels, archive-structure mode or
							// recoverable items, and adds the whole sanitised path as one label.
							gmailMessage.MailItem.Labels.Add(new LabelElement(folder));
						}
					}
				}

				foreach (var label in message.Labels)
				{
					//check if message label is set to be replaced
					if (configuration.ArchiveFolderStructure)
					{
						// In archive mode each message label is nested under the replaced archive
						// folder name, as "Archive/Work".
						var archiveFolderLabel = MessageLabelHelper.GetReplacedArchiveFolderStructureName(configuration, user);
						gmailMessage.MailItem.Labels.Add(new LabelElement(archiveFolderLabel + "/" + label));
					}
					else
					{
						gmailMessage.MailItem.Labels.Add(new LabelElement(label));
					}
				}

				// This is checked before the replaced labels are added, so a message with only
				// replaced labels still gets the fallback.
				if (needsFallbackLabel && !gmailMessage.MailItem.Labels.Any())
				{
					gmailMessage.MailItem.Labels.Add(new LabelElement("Migrated All Mail"));
				}

				var replacedLabels = MessageLabelHelper.GetReplacedMessageLabels(configuration, user);

				foreach (var replacedLabel in replacedLabels)
				{
					// Unlike FolderName, a replaced label is not split on '^'; the character is
					// just removed.
					gmailMessage.MailItem.Labels.Add(new LabelElement(replacedLabel.Replace("^", string.Empty)));
				}

				// Tasks are starred as well as flagged messages.
				if (message.IsFlagged || message.IsTask)
				{
					gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.STARRED);
				}

				if (!message.IsRead)
				{
					gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.UNREAD);
				}

				// Vault imports discard every property and label chosen above and keep only VAULT.
				if (configuration.MigrationPlatformImport == MigrationPlatformImport.MicrosoftVault)
				{
					gmailMessage.MailItem.MailItemProperties.Clear();
					gmailMessage.MailItem.MailItemProperties.Add(MailItemPropertyElement.VAULT);
					gmailMessage.MailItem.Labels.Clear();
				}
			}


			// The stream is fetched in every mode and then belongs to this object, which releases
			// it in Dispose.
			gmailMessage.DataStream = MailMessageUtils.GetDataStream(configuration, message);

			gmailMessage.MailItem.Rfc822Msg =
				new Rfc822MsgElement(message.Rfc822Message, Rfc822MsgElement.EncodingMethod.BASE64);

			gmailMessage.MessageSize = message.MessageSize;
			gmailMessage.Rfc822MessageId = message.MessageId;
			gmailMessage.Subject = message.InternalSubject;
			gmailMessage.EmailDate = message.EmailDate;

			return gmailMessage;
		}

		/// <summary>
		/// Adds Gmail labels to a Google Mail message to support deprovisioning.
		///
		/// This method applies a standard set of labels derived from message flags
		/// (INBOX, SENT, STARRED, etc.) and the message's original labels,
		/// all nested under a configurable prefix defined by
		/// Configuration.Deprovisioning.GoogleMailLabel.
		///
		/// Standard label mapping (examples):
		///  - INBOX      -> DEPROV/INBOX
		///  - SENT       -> DEPROV/SENT
		///  - DRAFT      -> DEPROV/DRAFT
		///  - TRASH      -> DEPROV/TRASH
		///  - SPAM       -> DEPROV/SPAM
		///  - IMPORTANT  -> DEPROV/IMPORTANT
		///  - STARRED    -> DEPROV/STARRED
		///  - UNREAD     -> DEPROV/UNREAD
		///
		/// Original labels are preserved as sub-labels of the prefix.
		///
		/// If no labels were added, the prefix itself is added so that the item
		/// has at least one label in the target mailbox. Chat items being restored
		/// also get a "Migrated Chats" sub-label.
		/// </summary>
		private static void ApplyDeprovisioningLabels(
			Configuration configuration,
			IInternalMailMessage message,
			GMailMessage gmailMessage)
		{
			var basePrefix = configuration.Deprovisioning.GoogleMailLabel;

			// With no prefix the method returns at once, leaving the entry with no labels at all,
			// not even the fallback.
			if (string.IsNullOrEmpty(basePrefix))
				return;

			// Only the first matching folder flag yields a label, while IMPORTANT, STARRED and
			// UNREAD are added on their own; with prefix "DEPROV", an unread inbox message gets
			// "DEPROV/INBOX" and "DEPROV/UNREAD".
			if (message.IsInbox)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("INBOX", configuration),
						basePrefix));
			}
			else if (message.IsSent)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("SENT", configuration),
						basePrefix));
			}
			else if (message.IsDraft)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("DRAFT", configuration),
						basePrefix));
			}
			else if (message.IsTrash)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("TRASH", configuration),
						basePrefix));
			}
			else if (message.IsSpam)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("SPAM", configuration),
						basePrefix));
			}

			if (message.IsImportant)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("IMPORTANT", configuration),
						basePrefix));
			}

			if (message.IsFlagged)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("STARRED", configuration),
						basePrefix));
			}

			if (!message.IsRead)
			{
				gmailMessage.MailItem.Labels.Add(
					BuildDeprovisioningLabel(
						MapStandardMailLabel("UNREAD", configuration),
						basePrefix));
			}

			// Original labels are nested as they stand, without sanitising or splitting on '^';
			// empty ones are skipped.
			foreach (var originalLabel in message.Labels)
            {
                if (!string.IsNullOrEmpty(originalLabel))
                {
                    gmailMessage.MailItem.Labels.Add(
                        BuildDeprovisioningLabel(originalLabel, basePrefix));
                }
            }

            // The bare prefix is added only when no label came from above; the chat label is added
            // after this check, so a restored chat with no other labels gets both the prefix and
            // "prefix/Migrated Chats".
            if (gmailMessage.MailItem.Labels?.Count == 0)
            {
                gmailMessage.MailItem.Labels.Add(new LabelElement(basePrefix));
            }

			if (message.IsChat && configuration.IsDeprovisioningRestore)
			{
				gmailMessage.MailItem.Labels.Add(BuildDeprovisioningLabel("Migrated Chats", basePrefix));
			}
		}

		/// <summary>
		/// Uses configurable DeprovisionStandardMailLabel mapping when present.
		/// </summary>
		private static string MapStandardMailLabel(string logical, Configuration configuration)
		{
			// Passes the logical name to the configuration's mapping, which may return a different
			// label name.
			return configuration.Deprovisioning.MapStandardMailLabel(logical);
		}

		private static LabelElement BuildDeprovisioningLabel(string originalLabel, string prefix)
		{
			// A prefix of "DEPROV" and a label of "Work" give "DEPROV/Work", which Gmail shows as
			// a nested label.
			var fullLabel = prefix + "/" + originalLabel;
			return new LabelElement(fullLabel);
		}
	}
}
