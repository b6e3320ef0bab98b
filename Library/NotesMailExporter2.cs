/*
 * Converts one Notes mail document into the message object built by MailMessageFactory and reports
 * whether it passed the required-field check. ExportMessage sets folder flags from the folder
 * name, then tries ExportMimeData, which may convert the document to MIME inside a shared
 * temporary database and serializes the MIME entity tree through WriteStream, WriteMimeStream and
 * the SetBoundaryStart overloads. If no MIME is produced, SetMessageProperties reads subject,
 * body, headers and attachments item by item instead. The static resolver methods turn Notes names
 * into display name and address pairs, caching successful Notes lookups. The temporary database,
 * its native handle and that cache are static, so every instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using Chilkat;
using Domino;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Exceptions;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Notes;
using NLog;

internal sealed partial class NotesMailExporter2 : ItemExporterBase, IDisposable
{
    #region Fields

    /// <summary>
    /// Used to create the NotesStream objects that WriteStream reads entity content into, and
    /// passed to the native MIME conversion.
    /// </summary>
    private readonly NotesSession _session;
    private static readonly Logger _log = LogManager.GetLogger($"{typeof(NotesMailExporter2).Namespace}.{nameof(NotesMailExporter2)}");
    /// <summary>
    /// Keyed by the trimmed address text. Only lookups that produced a non-empty Addr821 are
    /// stored, and nothing here removes entries.
    /// </summary>
    private static readonly Dictionary<string,NameValueStringPair> _cachedPair = new Dictionary<string,NameValueStringPair>();
    /// <summary>
    /// Created on first need by CreateTempDatabaseForConversion and then reused by every instance.
    /// It is only created again if outside code resets it to null through SetTempDatabase.
    /// </summary>
    private static NotesDatabase _tempDatabase = null;
    /// <summary>
    /// Filled by NSFDbOpen when the temporary database is created, and passed to the native MIME
    /// conversion together with that database.
    /// </summary>
    private static uint _NSFDBHandle;


    #endregion //Fields

    /// <summary>
    /// These accessors let code outside the class read or replace the shared temporary database and
    /// its native handle.
    /// </summary>
    public static NotesDatabase GetTempDatabase() { return _tempDatabase; }
    public static void SetTempDatabase(NotesDatabase database) { _tempDatabase = database; }
    public static uint GetTempDatabaseHandle() { return _NSFDBHandle; }
    public static void SetTempDatabaseHandle(uint handle) { _NSFDBHandle = handle; }

    #region Construction


    /// <summary>
    /// The base class and _userId both receive the user's ImportName.
    /// </summary>
    public NotesMailExporter2(Configuration configuration, NotesSession session, UserConfiguration user, string messageId, MessageType messageType)
        : base(configuration, user.ImportName)
    {
        _session = session;
        _messageId = messageId;
        _messageType = messageType;
        _user = user;
        _userId = _user.ImportName;
    }

    #endregion //Construction

    #region Interface Methods
    /// <summary>
    /// Returns false only when CheckRequiredFields rejects the message, and in that case
    /// PostProcessMessage is skipped. Any exception is logged with its message text and rethrown
    /// unchanged. The message is rebuilt on every call, so _emailMessage always holds the last
    /// export.
    /// </summary>
    public bool ExportMessage(NotesDocument doc, NotesDatabase database, Dictionary<string, string> originalAddresses, string attachmentsFolderName,
        DateTime created, IUserStatistics stats)
    {
        try
        {
            _log.Debug("{0}: Extracting message content", _messageId);
            _emailMessage = MailMessageFactory.Create(_configuration, _userId);
            _emailMessage.Id = _messageId;
            _emailMessage.MessageId = _messageId;
            _emailMessage.UserId = _userId;
            //inbox
            if (attachmentsFolderName == FOLDER_INBOX)
            {
                _emailMessage.IsInbox = true;
            }
            else if (attachmentsFolderName == FOLDER_SENT)
            {
                _emailMessage.IsSent = true;
            }
            else if (attachmentsFolderName == FOLDER_DRAFTS)
            {
                _emailMessage.IsDraft = true;
            }
            else if (attachmentsFolderName == FOLDER_TRASH)
            {
                _emailMessage.IsTrash = true;
            }
            else if (attachmentsFolderName == FOLDER_OUT_OF_OFFICE)
            {
                // Out-of-office documents get an empty folder name and no folder flag.
                _emailMessage.FolderName = String.Empty;
            }
            else
            {
                // In other folders, a document with a posted date but no modified date is treated
                // as sent mail. For example, if the posted date is set, the modified date is
                // MinValue and the setting is Mirror, the message keeps its cleaned folder name
                // and is also flagged as sent. A destination value other than the three listed
                // sets neither the folder nor the flag.
                DateTime postedDate = NotesItemReader.GetItemDate(doc, ITEM_POSTEDDATE);
                DateTime modifiedDate = NotesItemReader.GetItemDate(doc, ITEM_MODIFIEDDATE);
                if (postedDate != DateTime.MinValue && modifiedDate == DateTime.MinValue)
                {
                    switch (_configuration.NotesSentItemsDestination)
                    {
                        case NotesSentItemsDestination.Inbox:
                            _emailMessage.IsSent = true;
                            break;
                        case NotesSentItemsDestination.Mirror:
                            _emailMessage.FolderName = CleanFolderName(attachmentsFolderName);
                            _emailMessage.IsSent = true;
                            break;
                        case NotesSentItemsDestination.Folder:
                            _emailMessage.FolderName = CleanFolderName(attachmentsFolderName);
                            break;
                    }
                }
                else
                    _emailMessage.FolderName = CleanFolderName(attachmentsFolderName);
            }

            // The read state comes from the native helper by NoteID, not from a document item.
            _emailMessage.IsRead = NotesNativeHelper.IsRead(doc.NoteID);

            SetOriginalHeaders(doc);


            // False when there is no usable MIME: the Body has no MIME entity and conversion is
            // off or failed, or serialization threw. In that case the fields are read from
            // individual Notes items.
            bool useMimeData = ExportMimeData(doc, database);
            if (!useMimeData)
            {
                _log.Debug("{0}: Setting Standard Header Fields", _messageId);
                SetMessageProperties(doc);
            }

            ProcessAddressAndHeaders(doc, originalAddresses, useMimeData);

            _emailMessage.SetDate(created, true);

            // When attachments are not migrated, the optional label is added before the
            // attachments are dropped. The item-based path also skips extracting attachments in
            // this case.
            if (!_configuration.MigrateAttachments)
            {
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    _emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
                _emailMessage.DropAttachments();
            }

            #region Headers

            if (_configuration.NotesRemoveXHeaders)
            {
                _emailMessage.RemoveHeaderField("X-");
            }

            #endregion //Headers

            // Validation runs only after all content, addresses and header changes have been
            // applied.
            if (!CheckRequiredFields(_emailMessage, _configuration.ImportDomain, false))
            {
                return false;
            }

            PostProcessMessage(stats, _user, false);

            return true;
        }
        catch (Exception exc)
        {
            _log.Warn("Export failed for Message ID {0}, Message: {1}", _messageId, exc.Message);
            // The bare throw keeps the original stack trace.
            throw;
        }
    }




    /// <summary>
    /// Reads the MIME entity of the Body item. If there is none and NotesConvertToMime is set, it
    /// copies the document into the temporary database, converts the copy natively, and reads the
    /// MIME of the re-fetched copy. FailMigrationException passes through to the caller. Any other
    /// error returns false so that ExportMessage falls back to reading items.
    /// </summary>
    private bool ExportMimeData(NotesDocument document, NotesDatabase database)
    {
        bool result = false;
        NotesMIMEEntity docMimeData = document.GetMIMEEntity(STREAM_BODY);

        NotesDocument tempDocument = null;

        try
        {
            if (docMimeData == null && _configuration.NotesConvertToMime)
            {
                _log.Debug("{0}: Converting message to MIME", _messageId);

                //Convert to Temp mime data
                CreateTempDatabaseForConversion(database);
                
                // The conversion runs on a copy in the temporary database, leaving the source
                // document untouched.
                NotesDocument tempDoc = document.CopyToDatabase(_tempDatabase);
                string tempDocID = tempDoc.NoteID;
                
                bool isMimeConverted = NotesNativeHelper.ConvertToMIME(tempDocID, _session, _tempDatabase, _NSFDBHandle, _userId);

                if (isMimeConverted)
                {
                    _log.Debug("{0}: MIME Conversion successful", _messageId);
                    // The COM reference to the copy is released, and the copy is fetched again by
                    // NoteID after the conversion before its MIME is read.
                    Marshal.FinalReleaseComObject(tempDoc);
                    tempDocument = _tempDatabase.GetDocumentByID(tempDocID);
                    docMimeData = tempDocument.GetMIMEEntity(STREAM_BODY);
                }
                else
                {
                    _log.Warn("{0}: MIME Conversion attempted but failed - will attempt to use native data", _messageId);
                }
            }

            if (docMimeData != null)
            {
                // Headers starting with "<OLE-ID=" abort the export outright instead of falling
                // back to item extraction.
                if (!string.IsNullOrEmpty(docMimeData.Headers) && docMimeData.Headers.StartsWith("<OLE-ID="))
                {
                    throw new FailMigrationException("{0}: Native Notes messages are not supported");
                }

                _log.Debug("{0}: Retrieving MIME message data", _messageId);
                if (DoMimeData(document, docMimeData))
                {
                    result = true;
                }
            }
            return result;
        }
        catch (FailMigrationException)
        {
            throw;
        }
        catch (Exception exc)
        {
            _log.Warn(exc, "{0}: Error retrieving MIME, will attempt native extraction: {1}", _messageId, exc.Message);
            return false;
        }
        finally
        {
            // Only a copy that was converted and re-fetched is deleted here, with
            // RemovePermanently(true), and then released.
            if (tempDocument != null)
            {
                tempDocument.RemovePermanently(true);
                Marshal.FinalReleaseComObject(tempDocument);
            }
        }
    }

    /// <summary>
    /// Does nothing once the static database exists. The first call builds the temporary file
    /// location from the application name and the current _userId, so later exporters, including
    /// ones for other users, reuse that same file.
    /// </summary>
    private void CreateTempDatabaseForConversion(NotesDatabase database)
    {
        if (_tempDatabase == null)
        {
            string tempDatabaseLocation = _configuration.StorageContext.Database.GetTempNsfLocation(_configuration.ApplicationName,_userId);
            _log.Debug("creating temp database {0}", tempDatabaseLocation);
            // The copy is made from the source database, with an empty server name and 0 as the
            // third argument.
            _tempDatabase = database.CreateCopy(string.Empty, tempDatabaseLocation, 0);
            _log.Debug("created temp database {0}", tempDatabaseLocation);

            if (!_tempDatabase.IsOpen)
            {
                _tempDatabase.Open();
            }

            // The native return code is only logged. _NSFDBHandle is written through the ref
            // parameter.
            ushort result = NotesNativeHelper.NSFDbOpen(_tempDatabase.FilePath, ref _NSFDBHandle);
            _log.Debug("opened using native open command returned: {0}", result);
        }
    }

    /// <summary>
    /// Turns backslashes into slashes and then removes every occurrence of FOLDER_NAME_SEPARATOR.
    /// For example, "Work\Clients" becomes "Work/Clients" when the separator does not appear in the
    /// name.
    /// </summary>
    private static string CleanFolderName(string folderName)
    {
        return folderName.Replace('\\', '/').Replace(FOLDER_NAME_SEPARATOR, string.Empty);
    }

    /// <summary>
    /// Migrate Original Header Fields.
    /// </summary>
    /// <param name="document">Notes Document</param>
    private void SetOriginalHeaders(NotesDocument document)
    {
        // Each value of a repeated header is added separately, so multiple values under one key
        // are all kept.
        string headers = NotesItemReader.GetFirstItemText(document, ITEM_INTERNET_MAIL_HEADER);

        if (!String.IsNullOrEmpty(headers))
        {
            NameValueCollection messageHeaders = StringUtil.GetMessageHeaderCollection(headers, false);
            foreach (string messageKey in messageHeaders.AllKeys)
            {
                string[] messageValues = messageHeaders.GetValues(messageKey);
                if (messageValues != null)
                {
                    foreach (string messageValueString in messageValues)
                    {
                        _emailMessage.AddHeaderField2(messageKey, messageValueString);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Item-based fallback used when no MIME was produced. IsFlagged is true only when the
    /// importance text equals DOCUMENT_KEY_NORMAL. The message id set in ExportMessage is replaced
    /// only by a non-empty internet message id.
    /// </summary>
    private void SetMessageProperties(NotesDocument doc)
    {
        _emailMessage.Mailer = NotesItemReader.GetFirstItemText(doc, ITEM_MAILER);
        _emailMessage.Body = NotesItemReader.GetFirstItemText(doc, STREAM_BODY);
        _emailMessage.Subject = NotesItemReader.GetFirstItemText(doc, ITEM_SUBJECT);
        _emailMessage.IsFlagged = DOCUMENT_KEY_NORMAL.Equals(NotesItemReader.GetFirstItemText(doc, ITEM_IMPORTANCE));
        string messageId = NotesItemReader.GetFirstItemText(doc, ITEM_INTERNET_MESSAGE_ID);
        if (!string.IsNullOrEmpty(messageId))
        {
            _emailMessage.MessageId = messageId;
        }

        SetAdditionHeaderFields(doc);
        if (_configuration.MigrateAttachments)
        {
            GetMailAttachments(doc);
        }

    }

    /// <summary>
    /// Runs only when HasEmbedded is true. For each attachment-type item, the first value is taken
    /// as the file name. Every non-null item is released after it is inspected, whatever its type.
    /// </summary>
    private void GetMailAttachments(NotesDocument doc)
    {
        _log.Debug("Extracting message attachments");
        if (doc.HasEmbedded)
        {
            foreach (NotesItem item in (object[])doc.Items)
            {
                if (item != null)
                {
                    if (item.type == IT_TYPE.ATTACHMENT)
                    {
                        object[] values = (object[])item.Values;
                        if (values.Length > 0)
                        {
                           GetAttachment(doc, values[0].ToString());
                        }
                    }
                    Marshal.ReleaseComObject(item);
                }
            }
        }
    }

    /// <summary>
    /// Extracts the file to a temporary path and reads its bytes into the message. When
    /// ModifyMessages is set and the file exceeds the user's maximum message size, an empty
    /// attachment named with TEXT_FILE_EXTENSION appended is added instead. Errors are logged and
    /// swallowed, so one bad attachment does not stop the export.
    /// </summary>
    private void GetAttachment(NotesDocument doc, string filename)
    {
        _log.Debug("Extracting attachment {0}", filename);
        string tempFile = _configuration.StorageContext.GetTempFileName(_configuration.ApplicationName);
        NotesEmbeddedObject attachment = null;
        try
        {
            attachment = doc.GetAttachment(filename);
            _log.Debug("Attachment located");

            if (attachment != null)
            {
                if (_configuration.ModifyMessages && attachment.FileSize > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                {
                    _emailMessage.AddDataAttachment(
                        filename = filename + TEXT_FILE_EXTENSION,
                        new byte[] {}
                    );
                }
                else
                {
                    attachment.ExtractFile(tempFile);
                    var fileBytes = File.ReadAllBytes(tempFile);
                    _emailMessage.AddDataAttachment(filename, fileBytes);
                }
            }
        }
        catch (Exception exception)
        {
            _log.Warn(exception, "Unable to extract attachment for file: {0}", exception.Message);
        }
        finally
        {
            // The temporary file is deleted whether extraction succeeded or not, and the embedded
            // object is released afterwards.
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            if (attachment != null)
            {
                Marshal.ReleaseComObject(attachment);
            }
        }
    }


    /// <summary>
    /// Empty values are skipped. The original recipient is written under its item name through
    /// AddHeaderField2, and the original subject under XHEADER_ORIGINAL_SUBJECT through
    /// AddHeaderField.
    /// </summary>
    private void SetAdditionHeaderFields(NotesDocument doc)
    {
        _log.Debug("Setting headers from {0}/{1}", ITEM_ORIG_RECIPIENT, ITEM_ORIG_SUBJECT);

        string originalRecipient = NotesItemReader.GetFirstItemText(doc, ITEM_ORIG_RECIPIENT);
        if (!string.IsNullOrEmpty(originalRecipient))
        {
            _emailMessage.AddHeaderField2(ITEM_ORIG_RECIPIENT, originalRecipient);
        }

        string originalSubject = NotesItemReader.GetFirstItemText(doc, ITEM_ORIG_SUBJECT);
        if (!string.IsNullOrEmpty(originalSubject))
        {
            _emailMessage.AddHeaderField(XHEADER_ORIGINAL_SUBJECT, originalSubject);
        }
    }

    /// <summary>
    /// A caller-supplied address keyed by item name takes precedence over the document's own item
    /// text.
    /// </summary>
    private static string GetOriginalAddressString(NotesDocument doc, Dictionary<string,string> originalAddresses, string item)
    {
        if (!originalAddresses.ContainsKey(item))
        {
            return NotesItemReader.GetItemText(doc, item);
        }
        else
            return originalAddresses[item];
    }

    /// <summary>
    /// FromName is set only when a name exists, so an empty name leaves any earlier FromName in
    /// place.
    /// </summary>
    private void SetMessageFrom(NameValueStringPair fromAddress)
    {
        _emailMessage.From = fromAddress.Value;
        if (!string.IsNullOrEmpty(fromAddress.Name))
        {
            _emailMessage.FromName = fromAddress.Name;
        }
    }

    #endregion

    
    public static NameValueStringPair ResolveNotesName(Configuration configuration, NotesSession session, string emailFieldString, NotesNameResolution notesNameResolutionType)
    {
        _log.Debug("Resolving Email from {0} Name Resolution {1}",emailFieldString,notesNameResolutionType);
        if (string.IsNullOrEmpty(emailFieldString) || emailFieldString.Equals("irq_remove"))
        {
            return new NameValueStringPair{Name =  string.Empty, Value = string.Empty};
        }

        if (notesNameResolutionType == NotesNameResolution.Ignore)
        {
            return new NameValueStringPair { Name = string.Empty, Value = emailFieldString.ToLowerInvariant() };
        }

        string emailCleaned = emailFieldString.Trim().ToLowerInvariant();


        // Checked again because trimming can empty a string of whitespace.
        if (string.IsNullOrEmpty(emailCleaned) || emailCleaned.Equals("irq_remove"))
        {
            _log.Debug("Cleaned Email Empty");
            return new NameValueStringPair { Name = string.Empty, Value = string.Empty };
        }

        if (StringUtil.IsValidEmail(emailCleaned))
        {
            _log.Debug("Email '{0}' is valid - no need to look up", emailCleaned);
            return new NameValueStringPair { Name = string.Empty, Value = emailCleaned };
        }

        // The longer suffix is replaced before the shorter one, so an address ending in the
        // longer form has the whole suffix removed.
        emailCleaned = emailCleaned.Replace("@emailaddress.invalid", string.Empty).Replace("@emailaddress", string.Empty).Replace('<', '/');
        _log.Debug("Using cleaned Email '{0}'", emailCleaned);
        
        // The cleaned form is used only for these lookups. The ParseNotesAddress fallbacks receive
        // the original text.
        UserConfiguration unmappedUser = configuration.LocateUserFromObjectRef(emailCleaned,true);
        UserConfiguration mappedUser = UserCache.LocateUserFromObjectRef(emailCleaned,true);

        _log.Debug("Unmapped User Found {0}", unmappedUser != null);
        if (unmappedUser != null)
        {
            _log.Debug("Unmapped UserName: {0}", unmappedUser.ObjectRef);
        }
        _log.Debug("Mapped User Found {0}", mappedUser != null);
        if (mappedUser != null)
        {
            _log.Debug("Mapped UserName: {0}", mappedUser.ObjectRef);
        }

        if (notesNameResolutionType == NotesNameResolution.Lookup)
        {
            var user = unmappedUser ?? mappedUser;
            if (user != null)
            {
                // NotesDomainReplacement wins when it is set. For example, ImportDomain
                // "example.com" with replacement "corp.example" builds the address on
                // "corp.example". Trimming the joined name removes the stray space when the given
                // or family name is empty.
                string emailDomain = configuration.ImportDomain;
                if (!String.IsNullOrEmpty(configuration.NotesDomainReplacement)) emailDomain = configuration.NotesDomainReplacement;
                return new NameValueStringPair { Name = string.Concat(user.GivenName,' ', user.FamilyName).Trim(), 
                    Value = EmailAddressUtil.GetEmail(user.ImportName, emailDomain).Trim()
                };
            }
            return ParseNotesAddress(session, emailFieldString);
        }

        if (mappedUser != null && !string.IsNullOrEmpty(mappedUser.OriginalEmail))
        {
            //use the original email if it's available
           return new NameValueStringPair { Name = string.Concat(mappedUser.GivenName,' ',mappedUser.FamilyName).Trim(), Value = mappedUser.OriginalEmail};
        }
        if (unmappedUser != null)
        {
            string emailDomain = configuration.ImportDomain;
            if (!String.IsNullOrEmpty(configuration.NotesDomainReplacement)) emailDomain = configuration.NotesDomainReplacement;
            return new NameValueStringPair{Name = string.Concat(unmappedUser.GivenName,' ',unmappedUser.FamilyName).Trim(),
                Value = EmailAddressUtil.GetEmail(unmappedUser.ImportName, emailDomain).Trim()
            };
        }

        return ParseNotesAddress(session, emailFieldString);
    }

    public static NameValueStringPair ParseNotesAddress(NotesSession session, string emailFieldString)
    {
        string email;
        string emailFieldCleaned = emailFieldString.Trim();
        if (StringUtil.ContainsValidBracketedEmail(emailFieldCleaned, out email))
        {
            string displayName = emailFieldCleaned.Replace(email, string.Empty);
            displayName = displayName.Trim().Trim(new[] {'"', '\''});
            email = email.Trim(new[] {'<', '>'});

            return new NameValueStringPair {Name = displayName, Value = email};
        }
        if (_cachedPair.ContainsKey(emailFieldCleaned))
        {
            // A cache hit returns the same pair instance to every caller.
            return _cachedPair[emailFieldCleaned];
        }

        try
        {
            // CreateName parses the text as a Notes name. Only a result with a non-empty Addr821
            // is cached. An exception or an empty Addr821 falls through to returning the trimmed
            // input with no name, and that result is not cached, so it is looked up again next
            // time.
            NotesName notesName = session.CreateName(emailFieldCleaned, string.Empty);

            if (notesName != null)
            {
                if (!string.IsNullOrEmpty(notesName.Addr821))
                {
                    string addr822 = notesName.Addr822Phrase;
                    NameValueStringPair newpair = new NameValueStringPair
                    {
                        Name = addr822 ?? string.Empty,
                        Value = notesName.Addr821
                    };
                    _cachedPair[emailFieldCleaned] = newpair;
                    return newpair;
                }
            }
        }
        catch (Exception nameException)
        {
            _log.Warn("Unable to resolve email from: '{0}' {1}", emailFieldString, nameException.Message);
        }

        return new NameValueStringPair
        {
            Name = string.Empty,
            Value = emailFieldCleaned
        };
    }

    public static List<NameValueStringPair> ResolveNotesNameList(Configuration configuration, NotesSession session, string emailFieldString, NotesNameResolution notesNameResolutionType)
    {

        List<NameValueStringPair> addresses = new List<NameValueStringPair>();
        if (string.IsNullOrEmpty(emailFieldString))
        {
            _log.Debug("Addresses String empty");
            return addresses;
        }

        // The list is split on semicolons and on the "@@" that NotesItemReader.GetItemText joins
        // item values with; empty pieces and pairs that resolve to an empty value are dropped.
        foreach (string emailField in emailFieldString.Split(new[]{";", "@@"},StringSplitOptions.RemoveEmptyEntries))
        {
            // Each piece is resolved on its own. Order is preserved and duplicates are kept.
            NameValueStringPair pair = ResolveNotesName(configuration, session, emailField, notesNameResolutionType);
            _log.Debug("Asserting '{0}' email '{1}' returned", pair.Name, pair.Value);
            if (!string.IsNullOrEmpty(pair.Value))
            {
                addresses.Add(pair);
            }
        }

        return addresses;
    }

    /// <summary>
    /// Serializes the whole entity tree into memory and passes the bytes to SetFromMimeBytes. On
    /// any failure the root entity is released and false is returned, which sends ExportMessage to
    /// the item-based path.
    /// </summary>
    private bool DoMimeData(NotesDocument doc, NotesMIMEEntity mimeData)
    {
        try
        {
            MemoryStream memoryStream = new MemoryStream();
            try
            {
                WriteStream(mimeData, memoryStream, 0);
                _emailMessage.SetFromMimeBytes(memoryStream.ToArray());
                return true;
            }
            finally
            {
                memoryStream.Dispose();
            }
        }
        catch (Exception exc)
        {
            if(mimeData != null)
                Marshal.ReleaseComObject(mimeData);

            _log.Warn("MIME extraction failed - will attempt alternative extraction. Message: {0}", exc.Message);
            return false;
        }
    }

    /// <summary>
    /// Walks siblings in a loop and recurses into children. For each entity it writes the boundary
    /// start, the headers followed by a blank line, the preamble, the content, the children and
    /// then the boundary end. Each entity is released after its next sibling has been fetched.
    /// entityLevel is only passed down.
    /// </summary>
    private void WriteStream(NotesMIMEEntity mimeData, MemoryStream memoryStream, int entityLevel)
    {
        NotesMIMEEntity nextEntity;
        for (; mimeData != null; mimeData = nextEntity)
        {
            SetBoundaryStart(memoryStream, mimeData.BoundaryStart);

            bool encodeContent = false;
            NotesStream mimeStream = null;
            try
            {
                mimeStream = _session.CreateStream();
                mimeData.GetContentAsBytes(mimeStream, false);

                // For an oversized part, when documents migration is enabled and ModifyMessages is
                // set, only the headers are written, with attachment file names renamed. For
                // example, a part larger than the user's maximum size is written without its body.
                bool needs64Encoding = _configuration.DocumentsMigrationType != DocumentMigrationType.None && _configuration.ModifyMessages && mimeStream.Bytes > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder());

                if (!string.IsNullOrEmpty(mimeData.Headers))
                {
                    string headers = mimeData.Headers;
                    // The search ignores case, but the Replace below is case-sensitive, so only
                    // exact-case CONTENT_TYPE text is rewritten. When the search matches, the
                    // content is written base64-encoded.
                    if (headers.IndexOf(CONTENT_TYPE, StringComparison.InvariantCultureIgnoreCase) != -1)
                    {
                        encodeContent = true;
                    }

                    if (needs64Encoding)
                    {
                        headers = HandleAttachments(headers);
                    }

                    // Two CRLF pairs end the header block before the body.
                    string toWrite = headers.Replace(CONTENT_TYPE, CONTENT_TYPE_REPLACE) + "\r\n\r\n";
                    SetBoundaryStart(memoryStream, toWrite);
                }

                SetBoundaryStart(memoryStream, mimeData.Preamble);

                if (!needs64Encoding)
                {
                    WriteMimeStream(mimeData, mimeStream, memoryStream, encodeContent);
                }

                // Children are written before this entity's boundary end, so nested parts sit
                // inside their parent.
                NotesMIMEEntity entity = mimeData.GetFirstChildEntity();
                if (entity != null)
                {
                    WriteStream(entity, memoryStream, (entityLevel + 1));
                }

                SetBoundaryStart(memoryStream, mimeData.BoundaryEnd);
            }
            finally
            {
                Marshal.ReleaseComObject(mimeStream);
            }

            //Get next Node
            nextEntity = mimeData.GetNextSibling();
            Marshal.ReleaseComObject(mimeData);
        }
    }

    /// <summary>
    /// Parses the header text with Chilkat's Mime. If it describes an attachment,
    /// TEXT_FILE_EXTENSION is appended to the file name and the headers are regenerated with
    /// GetMime. For example, "report.pdf" gets the extension added after ".pdf". Anything that is
    /// not an attachment is returned unchanged.
    /// </summary>
    private static string HandleAttachments(string headers)
    {
        {
            Mime mimeAttachment = MimeUtils.GetMimeObject(Encoding.UTF8.GetBytes(headers));
            if (mimeAttachment.IsAttachment())
            {
                mimeAttachment.Filename += TEXT_FILE_EXTENSION;
                headers = mimeAttachment.GetMime();
            }
        }
        return headers;
    }

    /// <summary>
    /// Rewinds the Notes stream and copies it in chunks until IsEOS. When the flag is set, the
    /// whole body is base64-encoded as one unbroken string. GetBuffer with Length avoids a copy and
    /// skips unused buffer capacity.
    /// </summary>
    private static void WriteMimeStream(NotesMIMEEntity mimeData, NotesStream mimeStream, MemoryStream memoryStream, bool needs64Encoding)
    {
        mimeStream.Position = 0;

        using (MemoryStream readStream = new MemoryStream())
        {
            while (!mimeStream.IsEOS)
            {
                SetBoundaryStart(readStream, mimeStream.Read(-1));
            }

            if (needs64Encoding)
            {
                string encoded = System.Convert.ToBase64String(readStream.GetBuffer(), 0, (int)readStream.Length);
                SetBoundaryStart(memoryStream, encoded);
            }
            else
            {
                memoryStream.Write(readStream.GetBuffer(), 0, (int)readStream.Length);
            }
        }
    }

    // Used for writing Boundary information.
    private static void SetBoundaryStart(MemoryStream stream, string data)
    {
        // Null or empty strings write nothing. Text is written as UTF-8.
        if (string.IsNullOrEmpty(data))
        {
            return;
        }
        byte[] buffer = Encoding.UTF8.GetBytes(data);
        stream.Write(buffer, 0, buffer.Length);
    }

    // Used for writing MimeData streams.
    private static void SetBoundaryStart(MemoryStream stream, object reference)
    {
        // Content read from COM arrives as an array object, which is copied element by element
        // into a new byte buffer before being written.
        byte[] buffer = null;
        if (reference is Array)
        {
            Array arr = (Array)reference;
            buffer = new byte[arr.Length];
            arr.CopyTo(buffer, 0);
        }
        else if (reference is byte[])
        {
            buffer = (byte[])reference;
        }

        if (buffer.Length == 0)
        {
            return;
        }

        stream.Write(buffer, 0, buffer.Length);
    }

    /// <summary>
    /// Only delegates to the base class. The static temporary database and the cached name pairs
    /// outlive each instance.
    /// </summary>
    public void Dispose()
    {
        base.Dispose();
    }
}
