/*
 * Exports one mail item. Migrate derives the message id and creates the email message, with state
 * flags taken from the folder type and the item. TryReport downloads the full MIME, loads it into
 * that message, applies the attachment, tag and date options and checks required fields before
 * post-processing. Migrate must run before TryReport, which writes into the message created there.
 */
using System;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;

internal sealed class ZimbraMailExporter : ZimbraItemExporterBase, IMigrationStep
{
	private readonly IFailedItemManager _failedItemManager;

	public ZimbraMailExporter(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder zimbrafolder, ZimbraRestClient client, IFailedItemManager failedItemManager) : base(configuration, item, user, zimbrafolder, client)
	{
		this._failedItemManager = failedItemManager;
	}

	private static readonly Logger Logger = LogManager.GetLogger(ResourceStrings.aqt(844189225));

	public void Migrate(ZimbraService zimbraService, string messageId)
	{
		MemoryUtils.CheckMemoryAvailableToPerformOperation(this._configuration, ZimbraMailExporter.Logger, messageId);
		// With a Uid, the id is the Uid, a fixed separator and the import user name, so it does
		// not depend on the id the caller passes.
		this._messageId = ((this.Item.Uid == null) ? messageId : (this.Item.Uid + ResourceStrings.aqt(844192671) + this._user.ImportName));
		// Appending the folder id makes one Uid found in two folders give two distinct ids.
		if (this._messageType == MessageType.Email && this._configuration.ZimbraAllowDuplicateMessages && this._configuration.MigrationPlatformImport == MigrationPlatformImport.MigrateZimbra)
		{
			this._messageId = this._messageId + ResourceStrings.aqt(844192671) + this.Folder.FolderId;
		}
		base.MessageType = MessageType.Email;
		base.EmailMessage = MailMessageFactory.Create(this._configuration, this._userId);
		base.EmailMessage.IsRead = this.Item.IsRead;
		// Spam-class folders count as inbox, trash-class folders as trash, and both sent classes
		// as sent.
		base.EmailMessage.IsSent = (this.Folder.FolderType.Equals(BasicFolderType.SentItems) || this.Folder.FolderType == BasicFolderType.HiddenSentItems);
		base.EmailMessage.IsDraft = this.Folder.FolderType.Equals(BasicFolderType.DraftItems);
		base.EmailMessage.IsTrash = (this.Folder.FolderType.Equals(BasicFolderType.DeletedItems) || this.Folder.FolderType.Equals(BasicFolderType.VirtualTrash));
		base.EmailMessage.IsInbox = (this.Folder.FolderType.Equals(BasicFolderType.Inbox) || this.Folder.FolderType.Equals(BasicFolderType.VirtualSpamItems));
		base.EmailMessage.UserId = this._userId;
		base.EmailMessage.Id = this._messageId;
		base.EmailMessage.MessageId = this._messageId;
		base.EmailMessage.FolderName = this.Folder.Name.Replace(ResourceStrings.aqt(844189248), string.Empty);
		// A flagged item becomes a marked task, while high priority sets the message's flag.
		if (this.Item.IsFlagged)
		{
			base.EmailMessage.IsTask = this.Item.IsFlagged;
			base.EmailMessage.MailFlagStatus = MailFlagStatus.Marked;
		}
		if (this.Item.IsHighPriority)
		{
			base.EmailMessage.IsFlagged = true;
		}
	}

	public bool TryReport(IUserStatistics userStatistics)
	{
		ZimbraMailExporter.Logger.Debug(ResourceStrings.aqt(844191809), this._messageId);
		// Called outside the try, so a download failure has already been logged by DownloadBytes
		// and propagates unchanged.
		byte[] mimeBytes = this.DownloadBytes(null);
		bool result;
		try
		{
			base.EmailMessage.SetFromMimeBytes(mimeBytes);
			// When attachments are not migrated, the message may be labelled as modified before
			// its attachments are dropped.
			if (!this._configuration.MigrateAttachments)
			{
				if (this._configuration.LabelModifiedMessages && !string.IsNullOrEmpty(this._configuration.ModifiedMessagesLabel))
				{
					base.EmailMessage.AddLabel(this._configuration.ModifiedMessagesLabel);
				}
				base.EmailMessage.DropAttachments();
			}
			this.SaveTags();
			if (this._configuration.ZimbraUseSoapDate)
			{
				base.EmailMessage.EmailDate = this.Item.Date;
			}
			// Messages that fail the check return false without post-processing.
			if (!base.CheckRequiredFields(base.EmailMessage, this._configuration.ImportDomain, false, false))
			{
				result = false;
			}
			else
			{
				base.PostProcessMessage(userStatistics, this._user, false);
				result = true;
			}
		}
		catch (Exception ex)
		{
			ZimbraMailExporter.Logger.Warn(ResourceStrings.aqt(844192146), this._messageId, ex.Message);
			throw;
		}
		return result;
	}

	private void SaveTags()
	{
		// Tags become labels only when categories are enabled; a null or empty tag list adds
		// nothing.
		if (this._configuration.ZimbraCategories && this.Item.Tags != null && this.Item.Tags.Count > 0)
		{
			foreach (string item in this.Item.Tags)
			{
				base.EmailMessage.AddLabel(item);
			}
		}
	}

	bool IMigrationStep.CanHandle(string messageId)
	{
		return base.ItemHasBeenProcessed(messageId);
	}

	bool IMigrationStep.Verify(bool discover, IDbAccess db)
	{
		return base.Save(discover, db);
	}

	string IMigrationStep.GetName()
	{
		return base.GetItemDetails();
	}

	long IMigrationStep.GetOriginalSize()
	{
		return base.OriginalSize;
	}

	string IMigrationStep.GetMessageId()
	{
		return base.MessageId;
	}
}
