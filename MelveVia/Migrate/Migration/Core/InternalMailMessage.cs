/*
 * Wraps a Chilkat.Email object and adds per-message migration state such as folder flags, labels,
 * categories, flag times, store key material, hash and cached addresses. The header, recipient,
 * body, attachment and date members pass straight through to the wrapped email. Properties tagged
 * NotPersistable read and write that email directly, while most other properties are backed by
 * plain fields. Database work goes through an IDbAccess that EnsureDbAccess creates on first use
 * from the configuration, user id and runtime type. Call InitDbAccess or SetConfiguration before
 * Exists, Save, Load, Delete, UpdateField, LoadPartial or AppendLabel.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.IO.Compression;
using Newtonsoft.Json;

using System.Linq;
using MelveVia.Migrate.Migration.Core.MaaS.Database;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// The internal mail message is primarily a wrapper around the Chilkat mail message object.
/// </summary>
public class InternalMailMessage : IInternalMailMessage, IDisposable, IPersistable, IFailedItemRetry, ICloudStorageMailMetadata
{
    /// <summary>
    /// Shared logger, written to when SetFromMimeBytes gets no data and when a MaaS delete fails.
    /// </summary>
    private static readonly NLog.Logger log = NLog.LogManager.GetLogger("LogFileLogger");

    /// <summary>
    /// Database accessor. It stays null until EnsureDbAccess creates it on the first database call,
    /// and the same instance is reused for every later call.
    /// </summary>
    private IDbAccess _fas;
    /// <summary>
    /// Size assigned through MessageSize. Zero means nothing was assigned, and MessageSize then
    /// falls back to the Chilkat size.
    /// </summary>
    private int _messageSize;
    /// <summary>
    /// Set by SetFromMimeBytes, even when the input is empty, and never cleared in this class. Once
    /// set, MessageSize ignores _messageSize.
    /// </summary>
    private bool _fromRaw;
    private string _id;
    private string _userId;
    /// <summary>
    /// Raw bytes held independently of _email. No member here loads them into the wrapped message;
    /// SetFromMimeBytes uses its own argument.
    /// </summary>
    private byte[] _rfc822Message;
    private MigrationPlatformExport? _sourcePlatform;
    private bool _archive;
    private bool _inbox;
    private bool _sent;
    private bool _trash;
    private bool _draft;
    private bool _read;
    private bool _flagged;
    private bool _chat;
    private bool _important;
    private bool _spam;
    private bool _vault;
    private bool _recoverableItems;
    private bool _task;
    private MailFlagStatus _mailFlagStatus;
    private bool _attachment;
    private bool _hasAttachment;
    private bool _isEmailDateLocal;
    private FailedItemRetry _failedItemRetry;
    private Configuration _configuration;
    /// <summary>
    /// The wrapped message, created with the instance. It is disposed by Dispose and by the
    /// out-of-memory handlers in SetFromMimeBytes and AddRelatedData.
    /// </summary>
    private readonly Chilkat.Email _email = new Chilkat.Email();
    private string _exception = string.Empty;
    private List<ExtendedMapiProperty> _extendedProperties = new List<ExtendedMapiProperty>();
    private string _sourceId = string.Empty;
    private string _charset = string.Empty;
    private string _exchangeMessageClass = string.Empty;
    /// <summary>
    /// These date fields start at DateTimeUtility.EpochTime rather than DateTime.MinValue.
    /// </summary>
    private DateTime _internalDate = DateTimeUtility.EpochTime;
    private string _internalSubject = string.Empty;
    private string _internalMessageId = string.Empty;
    private string _folderName = string.Empty;
    private List<string> _labels = new List<string>();
    private DateTime _flagCompleteTime = DateTimeUtility.EpochTime;
    private DateTime _flagStartTime = DateTimeUtility.EpochTime;
    private DateTime _flagDueTime = DateTimeUtility.EpochTime;
    private List<ColoredCategory> _categories = new List<ColoredCategory>();
    /// <summary>
    /// Key and IV start as empty arrays and the random value starts at -1 until assigned. Nothing
    /// in this class reads them.
    /// </summary>
    private byte[] _storeKeyBytes = Array.Empty<byte>();
    private byte[] _storeIVBytes = Array.Empty<byte>();
    private int _storeRandomValue = -1;
    private string _md5Hash = string.Empty;
    private string _fromAddr = string.Empty;
    /// <summary>
    /// Cached address lists, separate from the Chilkat recipients. AddTo, AddCC and AddBcc do not
    /// update them.
    /// </summary>
    private List<string> _toAddresses = new List<string>();
    private List<string> _ccAddresses = new List<string>();
    private List<string> _bccAddresses = new List<string>();
    
    [PrimaryKey(true)]
    [LongText(true)]
    public string Id
    {
        get => _id;
        set => _id = value;
    }

    [CreateIndex(true)]
    public string UserId
    {
        get => _userId;
        set => _userId = value;
    }

    [LongText(true)]
    public string MessageId
    {
        // Maps to the Resent-Message-ID header, not Message-ID. The setter goes through
        // AddHeaderField.
        get => GetHeaderField("Resent-Message-ID");
        set => AddHeaderField("Resent-Message-ID", value);
    }

    public string Exception
    {
        get => _exception;
        set => _exception = value;
    }

    public int MessageSize
    {
        // Example: with 5000 assigned and no raw load, this returns 5000. After SetFromMimeBytes,
        // or with 0 assigned, it returns _email.Size.
        get => !_fromRaw && _messageSize != 0 ? _messageSize : _email.Size;
        set => _messageSize = value;
    }

    /// <summary>
    /// See: https://docs.microsoft.com/en-us/exchange/client-developer/legacy-protocols/mapi-properties
    /// </summary>
    public List<ExtendedMapiProperty> ExtendedMapiProperties
    {
        get => _extendedProperties;
        set => _extendedProperties = value;
    }

    public byte[] Rfc822Message
    {
        get => _rfc822Message;
        set => _rfc822Message = value;
    }

    [AllowNull(true)]
    public string SourceId
    {
        get => _sourceId;
        set => _sourceId = value;
    }

    [AllowNull(true)]
    public MigrationPlatformExport? SourcePlatform
    {
        get => _sourcePlatform;
        set => _sourcePlatform = value;
    }

    public string CharacterSet
    {
        get => _charset;
        set => _charset = value;
    }

    public bool IsArchive
    {
        get => _archive;
        set => _archive = value;
    }

    public bool IsInbox
    {
        get => _inbox;
        set => _inbox = value;
    }

    public bool IsSent
    {
        get => _sent;
        set => _sent = value;
    }

    public bool IsTrash
    {
        get => _trash;
        set => _trash = value;
    }

    public bool IsDraft
    {
        get => _draft;
        set => _draft = value;
    }

    public bool IsRead
    {
        get => _read;
        set => _read = value;
    }

    public bool IsFlagged
    {
        get => _flagged;
        set => _flagged = value;
    }

    public bool IsChat
    {
        get => _chat;
        set => _chat = value;
    }

    public bool IsImportant
    {
        get => _important;
        set => _important = value;
    }

    public bool IsSpam
    {
        get => _spam;
        set => _spam = value;
    }

    public bool IsVault
    {
        get => _vault;
        set => _vault = value;
    }

    public bool IsRecoverableItem
    {
        get => _recoverableItems;
        set => _recoverableItems = value;
    }

    public string ExchangeMessageClass
    {
        get => _exchangeMessageClass;
        set => _exchangeMessageClass = value;
    }

    public DateTime InternalDate
    {
        get => _internalDate;
        set => _internalDate = value;
    }

    public string InternalSubject
    {
        get => _internalSubject;
        set => _internalSubject = value;
    }

    public string InternalMessageId
    {
        get => _internalMessageId;
        set => _internalMessageId = value;
    }

    public string FolderName
    {
        get => _folderName;
        set => _folderName = value;
    }

    public List<string> Labels
    {
        get => _labels;
        set => _labels = value;
    }

    public bool IsTask
    {
        get => _task;
        set => _task = value;
    }

    public MailFlagStatus MailFlagStatus
    {
        get => _mailFlagStatus;
        set => _mailFlagStatus = value;
    }

    public DateTime FlagCompleteTime
    {
        get => _flagCompleteTime;
        set => _flagCompleteTime = value;
    }

    public DateTime FlagStartTime
    {
        get => _flagStartTime;
        set => _flagStartTime = value;
    }

    public DateTime FlagDueTime
    {
        get => _flagDueTime;
        set => _flagDueTime = value;
    }

    public List<ColoredCategory> Categories
    {
        get => _categories;
        set => _categories = value;
    }

    public bool IsAttachment
    {
        get => _attachment;
        set => _attachment = value;
    }

    public byte[] StoreKeyBytes
    {
        get => _storeKeyBytes;
        set => _storeKeyBytes = value;
    }

    public byte[] StoreIVBytes
    {
        get => _storeIVBytes;
        set => _storeIVBytes = value;
    }

    public int StoreRandomValue
    {
        get => _storeRandomValue;
        set => _storeRandomValue = value;
    }

    public string Md5Hash
    {
        get => _md5Hash;
        set => _md5Hash = value;
    }

    [AllowNull(true)]
    public string InternalFromAddress
    {
        get => _fromAddr;
        set => _fromAddr = value;
    }

    [AllowNull(true)]
    public List<string> InternalToAddresses
    {
        get => _toAddresses;
        set => _toAddresses = value;
    }

    [AllowNull(true)]
    public List<string> InternalCcAddresses
    {
        get => _ccAddresses;
        set => _ccAddresses = value;
    }

    [AllowNull(true)]
    public List<string> InternalBccAddresses
    {
        get => _bccAddresses;
        set => _bccAddresses = value;
    }
    
    public bool InternalHasAttachment
    {
        get => _hasAttachment;
        set => _hasAttachment = value;
    }

    public string Mailer
    {
        get => _email.Mailer;
        set => _email.Mailer = value;
    }
    
    [NotPersistable]
    public DateTime EmailDate
    {
        // The getter converts the Chilkat date using IsEmailDateLocal, so a date stored through
        // SetDate is read back with the same local or UTC reading. The setter infers that flag
        // from the value's Kind.
        get => EmailUtils.GetEmailDateTimeFromChilkat(_email, IsEmailDateLocal);
        set => SetDate(value);
    }
    
    [NotPersistable]
    public bool IsEmailDateLocal
    {
        get => _isEmailDateLocal;
        set => _isEmailDateLocal = value;
    }

    [NotPersistable]
    public string From
    {
        get => _email.From;
        set => _email.From = value;
    }

    [NotPersistable]
    public string FromAddress
    {
        get => _email.FromAddress;
        set => _email.FromAddress = value;
    }

    [NotPersistable]
    public string FromName
    {
        get => _email.FromName;
        set => _email.FromName = value;
    }

    [NotPersistable]
    public string Subject
    {
        get => _email.Subject;
        set => _email.Subject = value;
    }

    [NotPersistable]
    public string Sender
    {
        // The setter removes the existing Sender header before adding the new one, so the value
        // replaces the old one instead of adding a second header.
        get => _email.GetHeaderField("Sender"); 
        set
        {
            _email.RemoveHeaderField("Sender");
            _email.AddHeaderField("Sender", value);
        }
    }

    [NotPersistable]
    public string Body
    {
        get => _email.Body;
        set => _email.Body = value;
    }

    [NotPersistable]
    public string Charset
    {
        get => _email.Charset;
        set => _email.Charset = value;
    }

    [NotPersistable]
    public string EmailDateStr
    {
        get => _email.EmailDateStr;
    }

    [NotPersistable]
    public int Size
    {
        get => _email.Size;
    }

    [NotPersistable]
    public int NumTo
    {
        get => _email.NumTo;
    }

    [NotPersistable]
    public int NumCC
    {
        get => _email.NumCC;
    }

    [NotPersistable]
    public int NumBcc
    {
        get => _email.NumBcc;
    }

    [NotPersistable]
    public int NumAttachments
    {
        get => _email.NumAttachments;
    }

    [NotPersistable]
    public int NumHeaderFields
    {
        get => _email.NumHeaderFields;
    }

    [NotPersistable]
    public string LastErrorText
    {
        get => _email.LastErrorText;
    }

    [NotPersistable]
    public string Header
    {
        get => _email.Header;
    }

    public FailedItemRetry FailedItemRetry
    {
        get => _failedItemRetry;
        set => _failedItemRetry = value;
    }

    public int GetSize()
    {
        // Serializes the whole MIME message on every call and returns the byte count, so the
        // result reflects current content including attachments. This costs more than reading
        // Size.
        byte[] content = _email.GetMimeBinary();
        return content.Length;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    protected virtual void Dispose(bool disposing)
    {
        // The email is disposed whatever the value of disposing, since there are no unmanaged
        // fields of this class's own.
        _email?.Dispose();
    }


    public string GetToName(int index)
    {
        return _email.GetToName(index);
    }

    public string GetCcName(int index)
    {
        return _email.GetCcName(index);
    }

    public string GetBccName(int index)
    {
        return _email.GetBccName(index);
    }

    public string GetToAddr(int index)
    {
        return _email.GetToAddr(index);
    }

    public string GetCcAddr(int index)
    {
        return _email.GetCcAddr(index);
    }

    public string GetBccAddr(int index)
    {
        return _email.GetBccAddr(index);
    }

    public void ClearTo()
    {
        _email.ClearTo();
    }

    public void ClearCC()
    {
        _email.ClearCC();
    }

    public void ClearBcc()
    {
        _email.ClearBcc();
    }

    /// <summary>
    /// Appends a new unique header to the email only if it does not exist already.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="text"></param>
    public void AddHeaderField(string name, string text)
    {
        _email.AddHeaderField(name, text);
    }

    /// <summary>
    /// Appends a new unique header to the email even if it already exists.
    /// </summary>
    /// <param name="name"></param>
    /// <param name="text"></param>
    public void AddHeaderField2(string name, string text)
    {
        _email.AddHeaderField2(name, text);
    }

    public string GetHeaderField(string name)
    {
        return _email.GetHeaderField(name);
    }

    public string GetHeaderFieldName(int index)
    {
        return _email.GetHeaderFieldName(index);
    }

    public string GetHeaderFieldValue(int index)
    {
        return _email.GetHeaderFieldValue(index);
    }

    public void SetHtmlBody(string html)
    {
        _email.SetHtmlBody(html);
    }

    public void SetDateTime(DateTime dt)
    {
        // Always passes true for local, whatever dt.Kind is. SetDate, by contrast, decides from
        // Kind or from its argument.
        Chilkat.CkDateTime unspecifiedKind = new();
        unspecifiedKind.SetFromDateTimeTicks(true, dt.Ticks);
        _email.SetDt(unspecifiedKind);
    }

    public DateTime GetDateTime()
    {
        Chilkat.CkDateTime datetime = _email.GetDt();
        // Reads the ticks back as local time, matching SetDateTime.
        return new DateTime(datetime.GetAsDateTimeTicks(true));
    }
    
    public void SetDate(DateTime dt, bool? local = null)
    {
        // An explicit argument wins. Otherwise a Kind of Local or Unspecified counts as local, and
        // only Utc counts as UTC. Example: an Unspecified value with local null gives true, and a
        // Utc value gives false. The flag is stored so the EmailDate getter interprets the value
        // the same way.
        _isEmailDateLocal = local ?? (dt.Kind != DateTimeKind.Utc);
        Chilkat.CkDateTime unspecifiedKind = new ();
        unspecifiedKind.SetFromDateTimeTicks(_isEmailDateLocal, dt.Ticks);
        _email.SetDt(unspecifiedKind);
    }

    public void AddLabel(string label)
    {
        if (!string.IsNullOrEmpty(label))
        {
            // Backslashes are removed before the duplicate check, so "\Inbox" and "Inbox" both
            // become "Inbox" and are added once. Null or empty labels are ignored. List.Contains
            // compares with case sensitivity.
            string labelToAdd = label.Replace("\\", string.Empty);
            if (!Labels.Contains(labelToAdd))
            {
                Labels.Add(labelToAdd);
            }
        }
    }

    public void SaveEml(string fileName)
    {
        _email.SaveEml(fileName);
    }

    public bool LoadEml(string fileName)
    {
        return _email.LoadEml(fileName);
    }

    public byte[] GetMimeBinary()
    {
        return _email.GetMimeBinary();
    }

    public void SetAttachmentFilename(int index, string fileName)
    {
        _email.SetAttachmentFilename(index, fileName);
    }

    public bool DropSingleAttachment(int index)
    {
        return _email.DropSingleAttachment(index);
    }

    public void DropAttachments()
    {
        _email.DropAttachments();
    }

    public string GetAttachmentFilename(int index)
    {
        return _email.GetAttachmentFilename(index);
    }

    public int GetAttachmentSize(int index)
    {
        return _email.GetAttachmentSize(index);
    }

    public byte[] GetAttachmentData(int index)
    {
        return _email.GetAttachmentData(index);
    }

    public bool AddDataAttachment(string fileName, byte[] content)
    {
        return _email.AddDataAttachment(fileName, content);
    }

    public bool AddDataAttachment2(string fileName, byte[] content, string contentType)
    {
        return _email.AddDataAttachment2(fileName, content, contentType);
    }

    public bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive)
    {
        return _email.HasHeaderMatching(fieldName, valuePattern, caseSensitive);
    }

    public void RemoveHeaderField(string name)
    {
        _email.RemoveHeaderField(name);
    }

    public void SetTextBody(string bodyText, string contentType)
    {
        _email.SetTextBody(bodyText, contentType);
    }

    public void AddHtmlAlternativeBody(string bodyText)
    {
        _email.AddHtmlAlternativeBody(bodyText);
    }

    public void AddPlainTextAlternativeBody(string bodyText)
    {
        _email.AddPlainTextAlternativeBody(bodyText);
    }

    public void SetHtmlBodyWithCharset(string charset, byte[] bytes)
    {
        _email.SetMbHtmlBody(charset, bytes);
    }

    public void AppendToBody(string text)
    {
        _email.AppendToBody(text);
    }

    public bool HasPlainTextBody()
    {
        return _email.HasPlainTextBody();
    }

    public string GetPlainTextBody()
    {
        return _email.GetPlainTextBody();
    }

    public bool HasHtmlBody()
    {
        return _email.HasHtmlBody();
    }

    public string GetHtmlBody()
    {
        return _email.GetHtmlBody();
    }

    public bool AddTo(string friendlyName, string emailAddress)
    {
        // Friendly names go through GetFriendlyName before reaching Chilkat, as they also do in
        // AddCC and AddBcc.
        return _email.AddTo(GetFriendlyName(friendlyName), emailAddress);
    }

    public bool AddCC(string friendlyName, string emailAddress)
    {
        return _email.AddCC(GetFriendlyName(friendlyName), emailAddress);
    }

    public bool AddBcc(string friendlyName, string emailAddress)
    {
        return _email.AddBcc(GetFriendlyName(friendlyName), emailAddress);
    }

    public bool AddMultipleTo(string addresses)
    {
        return _email.AddMultipleTo(addresses);
    }

    public bool AddMultipleCC(string addresses)
    {
        return _email.AddMultipleCC(addresses);
    }

    public bool AddMultipleBcc(string addresses)
    {
        return _email.AddMultipleBcc(addresses);
    }

    private static string GetFriendlyName(string friendlyName)
    {
        // Example: "  Ann " becomes "Ann", and null or "   " becomes an empty string.
        if (string.IsNullOrWhiteSpace(friendlyName))
        {
            return string.Empty;
        }

        return friendlyName.Trim();
    }

    public bool SetFromMimeBytes(byte[] arr)
    {
        try
        {
            // The flag is set before the empty check, so even a rejected load makes MessageSize
            // report the Chilkat size from then on.
            _fromRaw = true;
            if (ByteArrayExtensions.IsNullOrEmpty(arr))
            {
                // Null or empty input returns false without touching _email.
                log.Warn("Internal Mail Message '{Id}' contains no data.", Id);
                return false;
            }

            return _email.SetFromMimeBytes(arr);
        }
        catch (OutOfMemoryException oex)
        {
            // The Chilkat object is disposed and a NonRetryableException is thrown. This instance
            // still holds the disposed object, so any later delegating call reaches a disposed
            // Chilkat.Email.
            _email.Dispose();
            throw new NonRetryableException("Chilkat out of memory error.", oex);
        }
    }

    public string AddRelatedData(string fileName, byte[] inData)
    {
        try
        {
            // Returns whatever string Chilkat gives for the added related item. Out-of-memory is
            // handled the same way as in SetFromMimeBytes.
            return _email.AddRelatedData(fileName, inData);
        }
        catch (OutOfMemoryException oex)
        {
            _email.Dispose();
            throw new NonRetryableException("Chilkat out of memory error.", oex);
        }
    }

    /// <summary>
    /// Verifies whether the message is in a special "reserved" folder.
    ///
    /// for Google Vault support. If the message is in a protected folder, do not inject labels like "INBOX".
    /// </summary>
    /// <returns></returns>
    public bool IsInSpecialFolder()
    {
        // True only for draft, inbox, sent or trash. Archive, spam, chat and the other flags do
        // not count.
        return IsDraft || IsInbox || IsSent || IsTrash;
    }

    public void InitDbAccess(Configuration configuration, string userId)
    {
        // UserId and configuration are set before EnsureDbAccess because the factory uses both. An
        // accessor that already exists is not rebuilt, so calling this again with another user
        // keeps the old one.
        UserId = userId;
        _configuration = configuration;
        EnsureDbAccess();
    }

    public string GetMetadataId()
    {
        // The metadata id is built by InternalBase from the user id and the message id.
        return InternalBase.GetMetadataId(UserId, Id);
    }

    public bool Exists()
    {
        EnsureDbAccess();
        return _fas.Exists(this);
    }

    /// <summary>
    /// Inserts or updates the message in the migration database.
    /// </summary>
    /// <returns></returns>
    public bool Save()
    {
        // Delegates to the accessor with null as its second argument.
        EnsureDbAccess();
        return _fas.Save(this, null);
    }

    public bool Save(bool allowUpdate)
    {
        return Save();
    }

    public virtual void Delete(string id)
    {
        EnsureDbAccess();
        // The regular store is cleared first, and its exceptions propagate. The MaaS copy is
        // removed only in MaaS mode. A failure there is logged and swallowed, so Delete still
        // returns normally.
        _fas.Delete(id);
        if (MigrationModeResolver.IsMaasMigrationMode)
        {
            try
            {
                MaasInternalMail mail = new MaasInternalMail(_configuration, this.UserId);
                // The same id argument is deleted from the MaaS store as from the regular store.
                mail.Delete(id);
            }
            catch (Exception e)
            {
                log.Error(e, "Failed to delete MaaS message '{Id}' from migration database.", id);
            }
        }
    }

    public bool Load(string id)
    {
        EnsureDbAccess();
        return _fas.Load(this, id);
    }

    /// <summary>
    /// This method is used for Lotus Notes migration. All messages from the Lotus Notes platform
    /// are stubbed with a guid. When the mail is finally downloaded and converted to MIME, we need
    /// to update the database representation of the message and this primarily includes reassociating
    /// attachments with the mail and other mail data.
    /// </summary>
    /// <param name="guid"></param>
    /// <returns></returns>
    public PartialMailEntry LoadPartial(string guid)
    {
        EnsureDbAccess();
        // Does not fill this instance; it returns the entry the accessor finds for the guid.
        return _fas.GetPartialMailEntry(guid);
    }

    public void UpdateField(string field, object obj)
    {
        EnsureDbAccess();
        // Writes one named field for this record without saving the other properties.
        _fas.SaveSingleObject(this, field, obj);
    }

    public void AppendLabel(string labelName, string sep)
    {
        EnsureDbAccess();
        // The current value is read from the database, not from the in-memory Labels list, which
        // this method leaves unchanged. Example: stored "A", sep ";" and label "B" give "A;B". A
        // stored null or empty value gives just "B". There is no duplicate check.
        object currentLabels = _fas.LoadSingleValue("Labels", this);
        string newLabels;
        if (currentLabels != null)
        {
            string storedLabels = (string)currentLabels;
            newLabels = string.IsNullOrEmpty(storedLabels) ? labelName : storedLabels + sep + labelName;
        }
        else
        {
            newLabels = labelName;
        }
        _fas.SaveSingleObject(this, "Labels", newLabels);
    }

    public override string ToString()
    {
        // Diagnostic text. EmailDate and Size are read live from the Chilkat object, so the output
        // reflects its current state.
        StringBuilder message = new StringBuilder("Mail:\n");
        message.Append("UserId: " + UserId);
        message.Append("\nMessageId: " + MessageId);
        message.Append("\nFrom: " + _email.Subject);
        message.Append("\nEmailDate: " + EmailDate);
        message.Append("\nId: " + Id);
        message.Append("\nIsArchive: " + IsArchive);
        message.Append("\nIsDraft: " + IsDraft);
        message.Append("\nIsFlagged: " + IsFlagged);
        message.Append("\nIsInbox: " + IsInbox);
        message.Append("\nIsRead: " + IsRead);
        message.Append("\nIsSent: " + IsSent);
        message.Append("\nSize: " + Size);
        message.Append("\nIsTrash: " + IsTrash);
        message.Append("\nIsRecoverableItem: " + IsRecoverableItem);
        return message.ToString();
    }

    public string GetForwardedHeader()
    {
        StringBuilder builder = new();
        // Builds a plain-text forward block with CRLF line endings. From and Subject lines are
        // always written; Date, To and Cc lines only when their headers are non-empty. The block
        // ends with two blank lines.
        builder.AppendWindowsEndOfLine("---------- Forwarded message ----------");
        builder.AppendWindowsEndOfLine("From: " + From);
        string dateHeaderVal = _email.GetHeaderField("Date");
        if (!string.IsNullOrEmpty(dateHeaderVal))
        {
            builder.AppendWindowsEndOfLine("Date: " + dateHeaderVal);
        }
        builder.AppendWindowsEndOfLine("Subject: " + _email.Subject);
        string toHeader = _email.GetHeaderField("To");
        if (!string.IsNullOrEmpty(toHeader))
        {
            builder.AppendWindowsEndOfLine("To: " + toHeader);
        }
        string ccHeader = _email.GetHeaderField("Cc");
        if (!string.IsNullOrEmpty(ccHeader))
        {
            builder.AppendWindowsEndOfLine("Cc: " + ccHeader);
        }
        builder.AppendWindowsEndOfLine();
        builder.AppendWindowsEndOfLine();
        return builder.ToString();
    }

    public string GetHtmlForwardedHeader()
    {
        StringBuilder builder = new ();
        // Same layout as GetForwardedHeader, but each line ends with "<br/>". The block ends with
        // a single "<br/>" line instead of two blank lines.
        builder.AppendWindowsEndOfLine("---------- Forwarded message ----------");
        builder.AppendWindowsEndOfLine("From: " + From + "<br/>");
        string dateHeaderVal = _email.GetHeaderField("Date");
        if (!string.IsNullOrEmpty(dateHeaderVal))
        {
            builder.AppendWindowsEndOfLine("Date: " + dateHeaderVal + "<br/>");
        }
        builder.AppendWindowsEndOfLine("Subject: " + _email.Subject + "<br/>");
        string toHeader = _email.GetHeaderField("To");
        if (!string.IsNullOrEmpty(toHeader))
        {
            builder.AppendWindowsEndOfLine("To: " + toHeader + "<br/>");
        }
        string ccHeader = _email.GetHeaderField("Cc");
        if (!string.IsNullOrEmpty(ccHeader))
        {
            builder.AppendWindowsEndOfLine("Cc: " + ccHeader + "<br/>");
        }
        builder.AppendWindowsEndOfLine("<br/>");
        return builder.ToString();
    }

    public List<string> GetUniqueRecipients(RecipientType type)
    {
        var recipients = new List<string>();
        var processed = new HashSet<string>();

        void TryAdd(string raw)
        {
            if (StringUtil.IsValidEmail(raw))
            {
                var email = raw.ToLowerInvariant();
                if (processed.Add(email))
                    recipients.Add(email);
            }
        }

        // ALL takes every group, including the sender. Any other single value takes only its own
        // group, so SENDER returns at most FromAddress.
        if (type == RecipientType.ALL || type == RecipientType.TO)
        {
            for (int i = 0; i < NumTo; i++)
                TryAdd(GetToAddr(i));
        }

        if (type == RecipientType.ALL || type == RecipientType.CC)
        {
            for (int i = 0; i < _email.NumCC; i++)
                TryAdd(GetCcAddr(i));
        }

        if (type == RecipientType.ALL || type == RecipientType.BCC)
        {
            for (int i = 0; i < NumBcc; i++)
                TryAdd(GetBccAddr(i));
        }

        if (type == RecipientType.ALL || type == RecipientType.SENDER)
        {
            TryAdd(FromAddress);
        }

        return recipients;
    }

    private void EnsureDbAccess()
    {
        if (_fas is null)
        {
            // Created from the configuration, the runtime type and the user id, so a subclass gets
            // an accessor for its own type. Without a prior InitDbAccess or SetConfiguration,
            // _configuration is still null here.
            _fas = DbAccessFactory.Create(_configuration, GetType(), UserId);
        }
    }

    public virtual void SetConfiguration(Configuration configuration)
    {
        // A null configuration is rejected. An accessor that already exists is kept, so the new
        // configuration only affects one created later.
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        _configuration = configuration;
    }
}
