/*
 * Turns one MIME message read from a PST into an archived email message ready for import. The
 * constructor builds the target message straight away: it sets the read and archive flags, maps
 * the source folder to sent, draft, inbox and trash flags, a folder name and labels according to
 * the configured archive naming mode, and adds categories as labels. Callers may then supply
 * extended MAPI properties and transport headers through the setters before calling ExportMessage.
 * ExportMessage takes MIME bytes from the rehydration service or from the original message,
 * applies the properties, date and attachment policy, and restores missing To, Cc and Bcc headers
 * from the transport headers. It then checks required fields and hands the message to the base
 * class for post-processing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Pst;
using Independentsoft.Email.Mime;
using Independentsoft.Msg;
using NLog;
using Message = Independentsoft.Msg.Message;

internal sealed class PstMessageExporter : ItemExporterBase, IDisposable
{
    private static readonly Logger Logger = LogManager.GetLogger("COS.Migration.Pst.ItemExporter");
    private readonly Independentsoft.Email.Mime.Message _originalMessage;
    /// <summary>
    /// Reference passed unchanged to the rehydration call in ExportMessage.
    /// </summary>
    private readonly string _customA2ARef;
    private List<ExtendedMapiProperty> _extendedMapiProperties;
    private string _messageHeaderAsString;
    private string _outlookHeader;

    /// <summary>
    /// InitialiseMessage and ExportMessage read these fields, so they are assigned before
    /// InitialiseMessage runs; the message type is always MIME here.
    /// </summary>
    public PstMessageExporter(Configuration configuration, UserConfiguration user, Independentsoft.Email.Mime.Message message,
        FolderInfo folder, string messageId, IList<string> categories, bool isDraft, bool isRead, string a2aRef) : 
        base(configuration, user.ImportName)
    {
        _user = user;
        _userId = user.ImportName;
        _folderName = folder.Name;
        _originalMessage = message;
        _messageId = messageId;
        _messageType = MessageType.MimeMessage;
        _customA2ARef = a2aRef;

        InitialiseMessage(folder, messageId, categories, isDraft, isRead);
    }
    
    public List<ExtendedMapiProperty> GetExtendedProperties()
    {
        return this._extendedMapiProperties;
    }

    /// <summary>
    /// Takes effect only if called before ExportMessage; the same list feeds the rehydration lookup
    /// and is copied onto the outgoing message when not null.
    /// </summary>
    public void SetExtendedProperties(List<ExtendedMapiProperty> extendedMapiProperties)
    {
        _extendedMapiProperties = extendedMapiProperties;
    }

    public string GetTransportHeaders()
    {
        return this._messageHeaderAsString;
    }

    /// <summary>
    /// Raw header text that CheckForExtraHeaders parses; if it is left unset, no missing recipient
    /// headers are restored.
    /// </summary>
    public void SetTransportHeaders(string messageHeaderAsString)
    {
        this._messageHeaderAsString = messageHeaderAsString;
    }

    public string GetExtraText()
    {
        return this._outlookHeader;
    }

    public void SetExtraText(string outlookHeader)
    {
        this._outlookHeader = outlookHeader;
    }

    public void Dispose()
    {
        base.Dispose();
    }

    
    private void InitialiseMessage(FolderInfo folder, string messageId, IList<string> categories, bool isDraft, bool isRead)
    {
        // The message is created first because SetMessageProperties and the category loop write
        // onto it.
        EmailMessage = MailMessageFactory.Create(_configuration, _userId);
        EmailMessage.IsRead = isRead;
        EmailMessage.IsArchive = true;

        //set message properties
        SetMessageProperties(folder, isDraft);
        EmailMessage.UserId = _userId;
        EmailMessage.Id = messageId;
        // Categories become labels only when CategoryLabels is on; a null or empty list adds
        // nothing.
        if (_configuration.CategoryLabels && categories != null && categories.Count > 0)
        {
            foreach (var category in categories)
            {
                EmailMessage.AddLabel(category);
            }
        }
    }

    private void SetMessageProperties(FolderInfo folderInfo,bool isMsgDraft)
    {
        // In the two label modes, a folder of type SentItemsSub sets IsSent and also keeps its own
        // name as FolderName, because it is not one of the four top-level special folders; a
        // top-level InboxMail folder sets IsInbox and leaves FolderName unset.
        if (this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalAndCustomLabels ||
            this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalAndCustomLabelsWithCustomFolderAndLabel)
        {

            EmailMessage.IsSent = folderInfo.Type == PstFolderType.SentItems ||
                                  folderInfo.Type == PstFolderType.SentItemsSub;
            // A message counts as a draft if its folder is the Draft folder or the caller flagged
            // it as one.
            EmailMessage.IsDraft = folderInfo.Type == PstFolderType.Draft || isMsgDraft;
            EmailMessage.IsInbox = folderInfo.Type == PstFolderType.InboxMail ||
                                   folderInfo.Type == PstFolderType.InboxMailSub;
            EmailMessage.IsTrash = folderInfo.Type == PstFolderType.DeletedItems ||
                                   folderInfo.Type == PstFolderType.DeletedItemsSub;
            if (folderInfo.Type != PstFolderType.InboxMail &&
                folderInfo.Type != PstFolderType.SentItems &&
                folderInfo.Type != PstFolderType.DeletedItems &&
                folderInfo.Type != PstFolderType.Draft 
               )
            {
                EmailMessage.FolderName = folderInfo.Name;
            }

            if (this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalAndCustomLabelsWithCustomFolderAndLabel)
            {
                this.EmailMessage.AddLabel(_configuration.PstArchiveLabel);
            }
           
        }
        else if (this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalFolderPaths ||
                 this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalFolderPathsWithCustomLabel)
        {
            EmailMessage.FolderName = folderInfo.Name;
            
            if (this._configuration.PstArchiveNaming == PstArchiveNaming.OriginalFolderPathsWithCustomLabel)
            {
                this.EmailMessage.AddLabel(_configuration.PstArchiveLabel);
            }
        }
        else
        {
            // Any other naming mode files every message under the configured archive label as its
            // folder name.
            EmailMessage.FolderName = _configuration.PstArchiveLabel;
        }
    }

    public bool ExportMessage(IUserStatistics userStatistics)
    {
        try
        {
            //set MIME content - if a2a is required, try fetching the eml file of the stub
            byte[] mimeContent = null;
            // Rehydration is tried only when both the service URI and the API key are non-empty.
            if (!string.IsNullOrEmpty(_configuration.PstArchive2AnywhereUri) &&
                !string.IsNullOrEmpty(_configuration.PstArchive2AnywhereApiKey))
            {
                mimeContent = StubRehydrationShared.RehyrateA2AStub(
                    _userId,
                    _configuration.PstArchive2AnywhereUri,
                    _configuration.PstArchive2AnywhereApiKey,
                    this._configuration.PstArchive2AnywhereTimeout,
                    this._configuration.PstArchive2AnywhereRetry,
                    this.GetExtendedProperties(),
                    _customA2ARef,
                    this._configuration.PstArchive2AnywhereType);
            }

            // A null result covers every case where rehydration was skipped or returned nothing,
            // so the original message's own MIME is saved and used instead.
            if (mimeContent == null)
            {
                //login to archive2anywhere failed, or 404 from rehydration service, or old version of pst archiver stubs, or archive2anywhere not being used
                using (MemoryStream ms = new MemoryStream())
                {
                    _originalMessage.Save(ms);
                    mimeContent = ms.ToArray();     
                }
            }
            
            EmailMessage.SetFromMimeBytes(mimeContent);

            //write the extended MAPI props from the pst to the resulting email headers
            if (this.GetExtendedProperties() != null)
            {
                EmailMessage.ExtendedMapiProperties = this.GetExtendedProperties();
            }

            //update the send date from what is held in the pst
            EmailMessage.EmailDate = _originalMessage.Date;

            //remove attachments if config dictates
            if (!_configuration.MigrateAttachments)
            {
                // The modified-message label is added only when labelling is enabled and the label
                // is non-empty, and it is added before the attachments are dropped.
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    EmailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }

                EmailMessage.DropAttachments();
            }

            // CheckForExtraHeaders runs as an argument, so missing recipient headers are inserted
            // before the required-field check sees the message; it passes true only when a To
            // header was restored.
            if (!CheckRequiredFields(EmailMessage, _configuration.ImportDomain, CheckForExtraHeaders(), false))
            {
                return false;
            }

            base.PostProcessMessage(userStatistics, _user, false);

            return true;
        }
        catch (Exception e)
        {
            // Failures are logged with the message id and then rethrown, so the caller still
            // receives the exception.
            Logger.Warn("Problem saving message: {0} {1}", _messageId, e.Message);
            throw;
        }
    }

    private bool CheckForExtraHeaders()
    {
        // With no transport headers, or none that parse, nothing is inserted and the result is
        // false.
        if (string.IsNullOrEmpty(this.GetTransportHeaders()))
        {
            return false;
        }

        var mimePropertyCollection = StringUtil.GetMessageHeaderCollection(this.GetTransportHeaders(), false);

        //return false when no email headers are found - thats messed-up
        if (mimePropertyCollection == null || mimePropertyCollection.Count == 0)
        {
            return false;
        }


        var matchesTo = false;

        // Headers are filled in only for recipient kinds the message has none of; Cc and Bcc are
        // inserted too but do not change the returned value.
        if (EmailMessage.NumTo == 0)
        {
            matchesTo = CheckAndInsertMissingHeader("To", ref mimePropertyCollection);
        }

        if (EmailMessage.NumCC == 0)
        {
            CheckAndInsertMissingHeader("Cc", ref mimePropertyCollection);
        }

        if (EmailMessage.NumBcc == 0)
        {
            CheckAndInsertMissingHeader("Bcc", ref mimePropertyCollection);
        }

        return matchesTo;
    }

    private bool CheckAndInsertMissingHeader(string name, ref System.Collections.Specialized.NameValueCollection mimePropertyCollection)
    {
        // An absent or empty header value leaves the message unchanged and returns false.
        if (!(string.IsNullOrEmpty(mimePropertyCollection[name])))
        {
            EmailMessage.AddHeaderField(name, mimePropertyCollection[name]);
            return true;
        }

        return false;
    }

}
