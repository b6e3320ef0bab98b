/*
 * Exports one migration item at a time and handles the fix-ups a mail message needs before it is
 * stored. Save reads _messageType to pick the matching typed field and persists it. For mail it
 * first adjusts headers, addresses and the message id, fills the internal fields and creates a
 * label. PostProcessMessage handles mail before saving: it drops excluded attachments, stores
 * large attachments as separate documents, strips attachments to fit the size limit and renames
 * risky attachments. Static helpers filter appointments by ownership, create labels and address
 * books, and decide from an in-run id set and the migration history whether an item is skipped. A
 * lock guards process-wide per-type counters that Save uses to log a running average duration.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.Exceptions;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using NLog;
using System.Globalization;
using System.Net;
using ICSharpCode.SharpZipLib.Zip;

namespace MelveVia.Migrate.Migration.Core
{
    public abstract partial class ItemExporterBase : IDisposable
    {
        /// <summary>
        /// Outcome values for a MIME message. Each alias in the second group has the same
        /// underlying value as its partner, so Valid == Succeeded is true. A switch cannot list
        /// both names of a pair as separate cases, and Enum.ToString on such a value may print
        /// either name.
        /// </summary>
        public enum MimeMessageStatus
        {
            /// <summary>
            /// As the first member, Oversize has underlying value 0, which is also the default of
            /// an unassigned field of this type; None is 4.
            /// </summary>
            Oversize,
            NotPresent,
            Succeeded,
            Failed,
            None,

            // Other spellings that callers use for the values above.
            Valid = Succeeded,
            Invalid = Failed,
            NotFound = NotPresent,
            Unknown = None,
        }

        /// <summary>
        /// Selects which typed field Save, ItemHasBeenProcessed and GetItemDetails work on. It is
        /// also the key for the static timing counters.
        /// </summary>
        protected MessageType _messageType;
        protected String _folderName;
        /// <summary>
        /// Passed to every Internal* object built here and embedded in the ids generated for
        /// offloaded attachments.
        /// </summary>
        protected string _userId;
        /// <summary>
        /// Dereferenced on the mail paths (IsGroupOrPublicFolder, name fields, label and folder
        /// helpers), so it must be set before SaveEmailMessage, PostProcessMessage or
        /// CreateTopLevelDocument run.
        /// </summary>
        protected UserConfiguration _user;
        /// <summary>
        /// Used as the Id for every existence check and for the folder documents created at the end
        /// of the class.
        /// </summary>
        protected string _messageId;

        /// <summary>
        /// Running byte total that is never reset here. SaveEmailMessage adds MessageSize,
        /// PostProcessMessage adds Size, SaveDocument adds FileSize and SaveEmlObject adds each
        /// offloaded attachment. A message that goes through both PostProcessMessage and Save is
        /// therefore counted twice.
        /// </summary>
        private long _originalSize;

        /// <summary>
        /// The only held item that Dispose(bool) disposes.
        /// </summary>
        protected IInternalMailMessage _emailMessage;
        protected InternalAppointment _appointmentMessage;
        protected InternalContact _contact;
        protected InternalGroup _group;

        protected InternalDocument _document;
        protected InternalChatMessage _chatMessage;
        protected InternalSite _site;
        protected InternalTask _taskMessage;
        protected InternalNote _note;

        public const string NO_FAILED_ITEM_DETAILS_MESSAGE = "Unable to obtain details by item id";

        protected Configuration _configuration;
        /// <summary>
        /// Captured when the instance is constructed. The duration logged by Save is measured from
        /// here, so it includes any time that passes between construction and the end of Save.
        /// </summary>
        protected DateTime _startTime = DateTime.Now;
        protected IUserStatistics _userStatistics;
        protected IStatisticsManager _statisticsManager;
        /// <summary>
        /// Resolved from the DI container in every constructor, independent of which statistics
        /// source is used.
        /// </summary>
        protected readonly IMigrationHistoryWorkerManager MigrationHistoryManager;

        /// <summary>
        /// Resolves the statistics manager from the DI container and continues in the
        /// three-argument constructor.
        /// </summary>
        protected ItemExporterBase(Configuration configuration, String userId)
            : this(configuration, userId, DIProvider.Resolve<IStatisticsManager>())
        {
        }

        /// <summary>
        /// The manager is asked for this user's statistics object. userId is used only for that
        /// lookup and is not stored in _userId.
        /// </summary>
        protected ItemExporterBase(Configuration configuration, String userId, IStatisticsManager statisticsManager)
        {
            _configuration = configuration
                ?? throw new ArgumentNullException(LogMessages.CONFIGURATION_IS_NULL_ERROR);
            _statisticsManager = statisticsManager ?? throw new ArgumentNullException(LogMessages.UNEXPECTED_NULL_PARAMETER);
            _userStatistics = _statisticsManager.GetUserStatistics(configuration, userId);
            MigrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        }

        /// <summary>
        /// Takes a ready statistics object. On this path _statisticsManager stays null, so nothing
        /// that needs the manager should run after this constructor.
        /// </summary>
        protected ItemExporterBase(Configuration configuration, IUserStatistics userStatistics)
        {
            _configuration = configuration ?? throw new ArgumentNullException(LogMessages.CONFIGURATION_IS_NULL_ERROR);
            _userStatistics = userStatistics ?? throw new ArgumentNullException(LogMessages.UNEXPECTED_NULL_PARAMETER);
            MigrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        }

        #region Class Members

        /// <summary>
        /// Static, so every exporter in the process shares one count per message type. It is read
        /// and written only inside the lock in Save's finally block.
        /// </summary>
        static readonly Dictionary<MessageType, long> _message_count = new Dictionary<MessageType, long>();
        /// <summary>
        /// Despite its name, this holds the running total of Save durations in milliseconds per
        /// type, not content lengths.
        /// </summary>
        static readonly Dictionary<MessageType, long> _message_content_length_sum =
            new Dictionary<MessageType, long>();
        /// <summary>
        /// Lock object for the two dictionaries. Dictionary is not safe for concurrent writes, so
        /// every update goes through this lock.
        /// </summary>
        static readonly object _message_counter_synchronizer = new object();

        // ReSharper disable StringLiteralTypo
        static readonly string[] _badFileExtensions =
        {
            ".app", ".acab", ".ade", ".adp", ".arj", ".apk", ".bas", ".bat", ".cmd", ".cab", ".chm", ".cil", ".cla", ".class", ".com", ".cpl", ".crt",
            ".csh", ".cer", ".dek", ".der", ".dex", ".dll", ".elf", ".eml", ".exe", ".exg", ".fon", ".fnt", ".fuf", ".gadget", ".hlp", ".hta", ".htc",
            ".hdp", ".htm", ".html", ".img", ".inf", ".ins", ".ipa", ".isu", ".its", ".jar", ".js", ".jse", ".jsp", ".key", ".kmz", ".ksh", ".lua",
            ".lnk", ".lib", ".lzh", ".lib.mui", ".mcf", ".mht", ".mim", ".msg", ".mst", ".mui", ".nsh", ".nws", ".ocx", ".ops", ".ops2", ".ops3",
            ".ops4", ".pcd", ".pdf", ".pfx", ".pif", ".pkpass", ".pl", ".pli", ".plugin", ".plo", ".prg", ".ps1", ".ps2", ".pwn", ".py", ".pyc", ".pyw",
            ".pyz", ".pyzw", ".rdp", ".rom", ".ran", ".reg", ".scr", ".sct", ".shb", ".shs", ".so", ".sor", ".swf", ".sqw", ".tcsh", ".theme", ".uvm",
            ".uvm2", ".uvm3", ".uvm4", ".vb", ".vba", ".vbe", ".vbs", ".vbscript", ".vbx", ".vxd", ".wcm", ".ws", ".wsc", ".wsf", ".wsh", ".xbap", ".xml",
            ".xpi", ".z", ".z2", ".z3", ".z4", ".zgz", ".zip", ".zipdll"
        };

        /// <summary>
        /// Archive names whose entries are inspected by ProcessZipFile. Every entry here except
        /// .zipx also appears in the risky list above, which FixupArchiveAttachments checks first.
        /// As a result, only .zipx attachments are actually opened and scanned.
        /// </summary>
        static readonly string[] _zipFileExtensions =
        {
            ".zip", ".zipx", ".cab", ".lzh", ".arj", ".jar"
        };
        // ReSharper restore StringLiteralTypo

        static Logger _log = LogManager.GetLogger(LoggingConstants.ITEM_EXPORTER_BASE);

        #endregion

        #region Class Properties

        public string MessageId => _messageId;

        /// <summary>
        /// The accumulated total from _originalSize; see that field for which paths add to it.
        /// </summary>
        public long OriginalSize => _originalSize;

        public InternalNote Note
        {
            get { return _note; }
            set { _note = value; }
        }

        public IInternalMailMessage EmailMessage
        {
            get { return _emailMessage; }
            set { _emailMessage = value; }
        }

        public InternalContact Contact
        {
            get { return _contact; }
            set { _contact = value; }
        }

        public InternalGroup Group
        {
            get { return _group; }
            set { _group = value; }
        }

        public InternalAppointment AppointmentMessage
        {
            get { return _appointmentMessage; }
            set { _appointmentMessage = value; }
        }

        public InternalDocument Document
        {
            get { return _document; }
            set { _document = value; }
        }

        public InternalChatMessage ChatMessage
        {
            get { return _chatMessage; }
            set { _chatMessage = value; }
        }

        public InternalSite Site
        {
            get { return _site; }
            set { _site = value; }
        }

        public InternalTask Task
        {
            get { return _taskMessage; }
            set { _taskMessage = value; }
        }

        public MessageType MessageType
        {
            get { return _messageType; }
            set { _messageType = value; }
        }

        #endregion

        #region Class Methods

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private bool _disposed = false;

        /// <summary>
        /// Disposes only the held mail message, and only when called through Dispose(). The other
        /// typed items are left alone. _disposed is set on every call.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
                if (disposing)
                {
                    _emailMessage?.Dispose();
                }
            _disposed = true;
        }



        /// <summary>
        /// True for a too-large message or a non-retryable error, or once the retry count passes
        /// the limit. With the default limit of 2, retryCount 2 still allows a retry (false) and
        /// retryCount 3 stops it (true).
        /// </summary>
        protected static bool IsNonRetryableException(Exception ex, int retryCount, int maxRetryCount = 2)
        {
            return ex is MessageTooLargeException ||
                   ex is NonRetryableException ||
                   retryCount > maxRetryCount;
        }

        /// <summary>
        /// Each of these checks builds a fresh object of one type, gives it the current _messageId
        /// and asks the store whether it exists. Nothing from the held item is read.
        /// </summary>
        bool ItemHasBeenMigratedAlready_Group()
        {
            InternalGroup group = new InternalGroup(_configuration, _userId);
            group.Id = _messageId;
            return group.Exists();
        }

        bool ItemHasBeenMigratedAlready_Task()
        {
            InternalTask task = new InternalTask(_configuration, _userId);
            task.Id = _messageId;
            return task.Exists();
        }

        bool ItemHasBeenMigratedAlready_Note()
        {
            InternalNote note = new InternalNote(_configuration, _userId);
            note.Id = _messageId;
            return note.Exists();
        }

        bool ItemHasBeenMigratedAlready_Contact()
        {
            InternalContact contact = new InternalContact(_configuration, _userId);
            contact.Id = _messageId;
            return contact.Exists();
        }

        bool ItemHasBeenMigratedAlready_Appointment()
        {
            InternalAppointment appointment = new InternalAppointment(_configuration, _userId);
            appointment.Id = _messageId;
            return appointment.Exists();
        }

        bool ItemHasBeenMigratedAlready_Document()
        {
            var document = new InternalDocument(_configuration, _userId, null);
            document.Id = _messageId;
            return document.Exists();
        }

        /// <summary>
        /// Variant with an explicit id, used by SaveEmlObject to test the id generated for an
        /// offloaded attachment.
        /// </summary>
        bool ItemHasBeenMigratedAlready_Document(string id)
        {
            var document = new InternalDocument(_configuration, _userId, null);
            document.Id = id;
            return document.Exists();
        }

        bool ItemHasBeenMigratedAlready_ChatMessage()
        {
            var chatMessage = new InternalChatMessage(_configuration, _userId);
            chatMessage.Id = _messageId;
            return chatMessage.Exists();
        }

        bool ItemHasBeenMigratedAlready_Site()
        {
            var site = new InternalSite(_configuration, _userId);
            site.Id = _messageId;
            return site.Exists();
        }

        /// <summary>
        /// Unlike the other checks, this one uses the userId argument rather than _userId. The
        /// temporary mail object is disposed after the check.
        /// </summary>
        bool ItemHasBeenMigratedAlready_Mail(string userId)
        {
            using (var mail = MailMessageFactory.Create(_configuration, userId))
            {
                mail.Id = _messageId;
                return mail.Exists();
            }
        }

        /// <summary>
        /// Dispatches on _messageType. DocumentFolder shares the document check, and Other is
        /// checked as a site. Any type without a case, such as GoogleChatAttachment, is reported as
        /// not yet processed.
        /// </summary>
        public bool ItemHasBeenProcessed(string userId)
        {
            switch (_messageType)
            {
                case MessageType.Appointment:
                    return ItemHasBeenMigratedAlready_Appointment();
                case MessageType.Contact:
                    return ItemHasBeenMigratedAlready_Contact();
                case MessageType.Document:
                case MessageType.DocumentFolder:
                    return ItemHasBeenMigratedAlready_Document();
                case MessageType.Group:
                    return ItemHasBeenMigratedAlready_Group();
                case MessageType.Mail:
                    return ItemHasBeenMigratedAlready_Mail(userId);
                case MessageType.Task:
                    return ItemHasBeenMigratedAlready_Task();
                case MessageType.Note:
                    return ItemHasBeenMigratedAlready_Note();
                case MessageType.Other:
                    return ItemHasBeenMigratedAlready_Site();
                case MessageType.ChatMessage:
                    return ItemHasBeenMigratedAlready_ChatMessage();
                default:
                    return false;
            }
        }

        /// <summary>
        /// Builds a short description from the typed property matching _messageType, so that
        /// property must be set. Types without a case (ChatMessage, DocumentFolder and others) give
        /// an empty string.
        /// </summary>
        public string GetItemDetails()
        {
            switch (_messageType)
            {
                case MessageType.Appointment:
                    return $"{AppointmentMessage.StartDate} {AppointmentMessage.Title}";
                case MessageType.Contact:
                    return $"–– {Contact.DisplayName}";
                case MessageType.Document:
                    return $"–– {Document.Title ?? String.Empty}";
                case MessageType.Group:
                    return $"–– {Group.Name}";
                case MessageType.Mail:
                    {
                        return $"{EmailMessage.EmailDate} {EmailMessage.Subject}";
                    }
                case MessageType.Task:
                    return $"–– {Task.Title}";
                case MessageType.Note:
                    return $"–– {Note.Subject ?? String.Empty}";
                case MessageType.Other:
                    return $"Page: {Site.Title ?? String.Empty}";
                default:
                    return String.Empty;
            }
        }

        /// <summary>
        /// Runs three steps in order: it clears the processing marker if auto-restart is on, waits
        /// for the configured delay, then dispatches on _messageType. The finally block always
        /// records timing, whether the save succeeds, returns false or throws.
        /// </summary>
        public bool Save(bool allowModification = true, IDbAccess dbAccess = null)
        {
            try
            {
                _log.Debug("Export message ({0})", _messageId);

                if (_configuration.AutoRestartCrashedUsers)
                {
                    // When crashed users are auto-restarted, the user's processing-item record is
                    // deleted before every item is saved.
                    InternalProcessingItem.Delete(_configuration, _userId);
                }

                if (_configuration.ItemExportDelay > 0)
                {
                    // A thread cannot finish while waiting on itself, so Join with a timeout on
                    // the current thread simply blocks for ItemExportDelay milliseconds.
                    System.Threading.Thread.CurrentThread.Join(_configuration.ItemExportDelay);
                }

                switch (_messageType)
                {
                    case MessageType.Mail:
                        return SaveEmailMessage(allowModification);
                    case MessageType.Appointment:
                        // Each branch checks its typed field first and throws CoreExportException
                        // instead of a null dereference. Timing is still recorded in finally.
                        if (_appointmentMessage == null)
                            throw new CoreExportException("Appointment message is null and Save is called");
                        return _appointmentMessage.Save();

                    case MessageType.Document:
                        if (_document == null)
                            throw new CoreExportException("Document message is null and save is called");
                        // Document and GoogleChatAttachment go through SaveDocument, which updates
                        // the size totals. DocumentFolder saves _document directly, with no size
                        // accounting.
                        return SaveDocument(dbAccess);

                    case MessageType.DocumentFolder:
                        if (_document == null)
                        {
                            throw new CoreExportException("Document folder message is null but save is called.");
                        }
                        return _document.Save();

                    case MessageType.GoogleChatAttachment:
                        if (_document == null)
                            throw new CoreExportException("Google chat attachment is null and save is called");
                        return SaveDocument(dbAccess);

                    case MessageType.ChatMessage:
                        if (_chatMessage == null)
                            throw new CoreExportException("Chat message is null and save is called");
                        return _chatMessage.Save();

                    case MessageType.Other:
                        if (_site == null)
                            throw new CoreExportException("Site is null and save is called");
                        return _site.Save();

                    case MessageType.Contact:
                        if (_contact == null)
                            throw new CoreExportException("Contact is null and save is called");

                        // ensure the contact has a display name
                        if (String.IsNullOrEmpty(_contact.DisplayName))
                        {
                            // Fills in a missing display name from the contact's other fields
                            // before saving, so a contact is never stored with an empty
                            // DisplayName.
                            _contact.DisplayName = _contact.BuildDisplayName();
                        }

                        return _contact.Save();

                    case MessageType.Group:
                        if (_group == null)
                            throw new CoreExportException("Group is null and save is called");
                        return _group.Save();

                    case MessageType.Task:
                        if (_taskMessage == null)
                            throw new CoreExportException("Task is null and save is called");
                        return SaveTaskMessage();

                    case MessageType.Note:
                        if (_note == null)
                            throw new CoreExportException("Note is null and save is called");
                        return _note.Save();
                }

                // Reached for message types that have no case above. Nothing is saved.
                return false;
            }
            finally
            {
                // Elapsed time since construction (_startTime), truncated to whole milliseconds.
                long duration = (long)(DateTime.Now - _startTime).TotalMilliseconds;
                long count;
                long sum;
                lock (_message_counter_synchronizer)
                {
                    // If the key exists, the count is pre-incremented in place and written back.
                    // Otherwise it starts at 1. Example: the first Mail save gives count 1; a
                    // second gives 2.
                    _message_count[_messageType] = _message_count.ContainsKey(_messageType)
                        ? ++_message_count[_messageType]
                        : (_message_count[_messageType] = 1);

                    // Same pattern for the duration total. Example: saves of 500 ms and 301 ms
                    // leave sum 801, and the logged average is 801 / 2 = 400, because integer
                    // division truncates.
                    _message_content_length_sum[_messageType] = _message_content_length_sum.ContainsKey(_messageType)
                        ? _message_content_length_sum[_messageType] += duration
                        : (_message_content_length_sum[_messageType] = duration);
                    // Copied while the lock is held so the logged average uses a consistent count
                    // and sum pair.
                    count = _message_count[_messageType];
                    sum = _message_content_length_sum[_messageType];
                }
                _log.Debug("Message {0} took {1}ms, running average {2}ms", _messageId, duration,
                    sum / count);

                // flush memory
                MemoryUtils.FlushMemory(false);
            }
        }

        /// <summary>
        /// Adds the task size to user statistics only when the save succeeded and the import is an
        /// Exchange web-services import.
        /// </summary>
        private bool SaveTaskMessage()
        {
            bool success = _taskMessage.Save();
            if (success && _configuration.IsExchangeWsImport())
            {
                _userStatistics.IncrementSizeExported(_taskMessage.MessageSize);
            }
            return success;
        }

        /// <summary>
        /// Steps in order: a regex skip check, optional header, address and id modifications, then
        /// the internal fields, serialization, a label and the store. When
        /// ShouldSkipRegexMatchedMessage returns true, nothing is saved or counted and false is
        /// returned.
        /// </summary>
        private bool SaveEmailMessage(bool allowModification)
        {
            if (_emailMessage == null)
            {
                throw new CoreExportException("Email message is null and save is called");
            }

            if (ShouldSkipRegexMatchedMessage(_emailMessage))
            {
                return false;
            }

            // Only assigned and used inside the Gmail-import block below.
            string newMessageId = null;
            bool removeFirstDomain;
            // With allowModification false, every header, address and id change is skipped. The
            // internal fields are still filled and the message is still saved.
            if (allowModification)
            {
                removeFirstDomain = false;
                if (!_user.IsGroupOrPublicFolder() && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleExchange)
                {
                    // A true result means FixupToFromFields has already set From for a sent
                    // message, so the domain replacement of From below is skipped.
                    removeFirstDomain = FixupToFromFields();
                }

                // Despite its name, this method enforces header-length limits for Exchange
                // web-services imports. Its exceptions propagate out of Save.
                AddExporterNameHeaderIfMissing(_emailMessage);
                // Runs before the X-Received fix-up, so EnsureDateHeader there finds a Date header
                // in the expected format.
                FixUpDateHeader(_emailMessage);
                FixUpXReceivedHeader(_emailMessage);

                // In this mode AddHeaderField writes an X-Received value built from the Date
                // header without first checking for an existing one, unlike FixUpXReceivedHeader.
                if (_configuration.IsExchangeWsImport() && _configuration.ExchangeWsStripReceivedHeaders)
                {
                    string rh = EnsureDateHeader(_emailMessage);
                    _emailMessage.AddHeaderField(XHeaders.XReceivedKey, "for fake@relay.example / " + rh);
                }

                if (_configuration.DomainReplacementEmail)
                {
                    // Rewrites To, Cc and Bcc through the same helper, passing the list-specific
                    // getters, clear action and add action as delegates.
                    ReplaceHeaderRecipients(_emailMessage.NumTo, index => _emailMessage.GetToName(index), index => _emailMessage.GetToAddr(index), () => _emailMessage.ClearTo(), (name, address) => _emailMessage.AddTo(name, address));
                    ReplaceHeaderRecipients(_emailMessage.NumCC, index => _emailMessage.GetCcName(index), index => _emailMessage.GetCcAddr(index), () => _emailMessage.ClearCC(), (name, address) => _emailMessage.AddCC(name, address));
                    ReplaceHeaderRecipients(_emailMessage.NumBcc, index => _emailMessage.GetBccName(index), index => _emailMessage.GetBccAddr(index), () => _emailMessage.ClearBcc(), (name, address) => _emailMessage.AddBcc(name, address));
                    if (!removeFirstDomain)
                    {
                        string fromAddress = _emailMessage.FromAddress;
                        DomainReplacer.ReplaceDomainAddreses(ref fromAddress, DomainReplacementType.Email, _configuration);
                        _emailMessage.FromAddress = fromAddress;
                    }
                }

                // Message-id normalization for Gmail imports. Example: "abc@host" becomes
                // "<abc@host>", and "abc" becomes "<abc>" and then "<abc@" + ImportDomain + ">".
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleExchange || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
                {
                    newMessageId = _emailMessage.MessageId;
                    if (!newMessageId.StartsWith("<"))
                    {
                        newMessageId = "<" + newMessageId;
                    }

                    if (!newMessageId.EndsWith(">"))
                    {
                        newMessageId += ">";
                    }

                    // if message id has no domain or doesn't contain '@' character, add ImportDomain
                    if (!newMessageId.Contains("@"))
                    {
                        // Inserting at Length - 1 places the domain just before the closing '>'
                        // added above.
                        newMessageId = newMessageId.Insert(newMessageId.Length - 1,
                                                           "@" + _configuration.ImportDomain);
                    }
                    _emailMessage.MessageId = newMessageId;
                }

                _emailMessage.AddHeaderField("X-Dm", VersionHelper.GetUserAgent());
                // Copies the message's detected Charset into the CharacterSet that is used when it
                // is written out.
                _emailMessage.CharacterSet = _emailMessage.Charset;
            }

            // The Internal* fields are filled after all modifications, so they hold the replaced
            // addresses and the normalized id. GetUniqueRecipients is called once per recipient
            // kind.
            _emailMessage.InternalMessageId = _emailMessage.MessageId;
            _emailMessage.InternalToAddresses = _emailMessage.GetUniqueRecipients(RecipientType.To);
            _emailMessage.InternalCcAddresses = _emailMessage.GetUniqueRecipients(RecipientType.Cc);
            _emailMessage.InternalBccAddresses = _emailMessage.GetUniqueRecipients(RecipientType.Bcc);
            _emailMessage.InternalFromAddress = _emailMessage.FromAddress;
            // The OR keeps an earlier true flag, even if attachments were dropped before this
            // point.
            _emailMessage.InternalHasAttachment = _emailMessage.InternalHasAttachment || _emailMessage.NumAttachments > 0;

            // EpochTime marks an unset internal date. It is then taken from the message's own
            // date.
            if (_emailMessage.InternalDate == DateTimeUtility.EpochTime)
            {
                _emailMessage.InternalDate = _emailMessage.EmailDate;
            }

            // An empty subject leaves any existing InternalSubject untouched.
            if (!String.IsNullOrEmpty(_emailMessage.Subject))
            {
                _emailMessage.InternalSubject = _emailMessage.Subject;
            }

            // Runs before MessageSize is read and before the label and the save below.
            MailMessageUtils.SaveRfc822BytesAndUpdateMessage(_configuration, _emailMessage);
            // Returns an empty string unless the configuration asks for full folder labels. Here
            // the result is only logged.
            string labelName = SaveLabelWithArchiveStructure(_configuration, _user, _emailMessage, _userId);
            // The original size grows even when Save fails. Exported size in the statistics grows
            // only on success.
            _originalSize += _emailMessage.MessageSize;
            _log.Debug("Email message '{0}' for folder {1}", _emailMessage, labelName);
            bool result = _emailMessage.Save();

            if (result)
            {
                _userStatistics.IncrementSizeExported(_emailMessage.MessageSize);
            }

            return result;
        }

        /// <summary>
        /// The Date header is rewritten from EmailDate unless it parses exactly as "ddd, dd MMM
        /// yyyy HH:mm:ss zzz" in en-US. Any extra text, such as a trailing zone comment, makes the
        /// exact match fail and causes a rewrite.
        /// </summary>
        private static void FixUpDateHeader(IInternalMailMessage emailMessage)
        {
            DateTime parsedDate;
            if (!DateTime.TryParseExact(emailMessage.GetHeaderField("Date"), "ddd, dd MMM yyyy HH:mm:ss zzz",
                    new CultureInfo("en-US"), DateTimeStyles.None, out parsedDate))
            {
                emailMessage.AddHeaderField("Date", FormatEmailDateHeader(emailMessage.EmailDate));
            }
        }

        /// <summary>
        /// Applies only to Exchange web-services imports. Every value of every header outside the
        /// exception set is checked against 32768 characters. Over-long values are either trimmed
        /// or collected for an error. After the scan, the whole header block is checked against
        /// 262144 characters. Example: a 40000-character value is cut to 32768 when trimming is on;
        /// otherwise its key is reported.
        /// </summary>
        private void AddExporterNameHeaderIfMissing(IInternalMailMessage emailMessage)
        {
            if (!_configuration.IsExchangeWsImport()) return;

            const int maxHeaderValueLength = 32768;
            const int maxHeaderValueBlockLength = 262144;
            // List of headers that should not be trimmed
            string[] exceptionHeaders = { "x-mimetrack", "x-auto-generated-message-id", "x-auto-original-message-id" };
            // Header names are matched case-insensitively, so "X-MimeTrack" is also exempt.
            HashSet<string> exceptionHeadersSet = new HashSet<string>(exceptionHeaders, StringComparer.OrdinalIgnoreCase);

            // Parses the raw header text into a name-value collection. A header name can carry
            // several values, and each one is checked.
            var headerCollection = StringUtil.GetMessageHeaderCollection(emailMessage.Header);

            HashSet<string> headersToRemove = new HashSet<string>();

            // Check each header value
            for (int i = 0; i < headerCollection.Count; i++)
            {
                string key = headerCollection.GetKey(i);

                if (!exceptionHeadersSet.Contains(key))
                {
                    foreach (string value in headerCollection.GetValues(i))
                    {
                        if (value.Length > maxHeaderValueLength)
                        {
                            if (_configuration.ExchangeWsTrimOversizedHeaders)
                            {
                                _log.Debug(
                                    $"Message {emailMessage.MessageId} has excessively long header '{key}', value is trimmed");
                                string trimmedValue = value.Substring(0,
                                    maxHeaderValueLength); // Trim the value to the max length allowed
                                emailMessage.AddHeaderField(key, trimmedValue);
                            }
                            else
                            {
                                _log.Warn(
                                    $"Message {emailMessage.MessageId} has excessively long header '{key}' with length {value.Length}");
                                // Add the key to a list of headers to be removed
                                headersToRemove.Add(key);
                            }
                        }
                    }
                }
            }

            // Thrown only after all headers have been scanned, so the message lists every
            // offending key at once.
            if (headersToRemove.Count > 0)
                throw new OversizedHeaderValueException(
                    $"The following headers exceeded the maximum length and were not modified: {string.Join(",", headersToRemove)}. Trim oversized header option is turned off.");


            // Checked even when every single value is within its own limit. A block over 262144
            // characters is rejected as a whole.
            if (emailMessage.Header.Length > maxHeaderValueBlockLength)
            {
                _log.Warn($"Message {emailMessage.MessageId} has excessively long block of headers with length {emailMessage.Header.Length}.");

                throw new OversizedHeaderException($"Message {emailMessage.MessageId} has excessively long block of headers with length {emailMessage.Header.Length}.");
            }
        }

        /// <summary>
        /// Returns the Date email header or generates a new one
        /// </summary>
        /// <param name="emailMessage"></param>
        /// <returns></returns>
        private static string EnsureDateHeader(IInternalMailMessage emailMessage)
        {
            // After a new Date header is written, it is read back, so the caller gets the stored
            // form rather than the formatted input.
            string result = emailMessage.GetHeaderField("Date");
            if (string.IsNullOrEmpty(result))
            {
                emailMessage.AddHeaderField("Date", FormatEmailDateHeader(emailMessage.EmailDate));
                result = emailMessage.GetHeaderField("Date");
            }

            return result;
        }

        /// <summary>
        /// Formats the date in local time and removes the last colon, which is always the one
        /// inside the zone offset because zzz includes a colon. Example: a time of 14:05:09 at
        /// offset +02:00 ends in "14:05:09 +0200". ToLocalTime treats an Unspecified DateTime as
        /// UTC.
        /// </summary>
        private static string FormatEmailDateHeader(DateTime emailDateTime)
        {
            string result = emailDateTime.ToLocalTime().ToString("ddd, dd MMM yyyy HH:mm:ss zzz",
                new CultureInfo("en-US"));
            // remove last ':' char in time zone
            int lastColonIndex = result.LastIndexOf(':');
            if (lastColonIndex != -1)
            {
                result = result.Remove(lastColonIndex, 1);
            }
            return result;
        }

        private void ReplaceHeaderRecipients(int numRecipients, Func<int, string> getHeaderNameFunc,
            Func<int, string> getHeaderAddrFunc, Action clearTo, Func<string, string, bool> addToFunc)
        {
            if (numRecipients > 0)
            {
                var recipients = new List<NameValueStringPair>();
                for (int i = 0; i < numRecipients; i++)
                {
                    string tempAddress = getHeaderAddrFunc(i);
                    try
                    {
                        string oldAddress = tempAddress;
                        // If replacement throws, a warning is logged and the recipient is still
                        // kept, with the address as it stands after the call.
                        DomainReplacer.ReplaceDomainAddreses(ref tempAddress, DomainReplacementType.Email, _configuration);
                        _log.Debug($"Replaced old email address: '{oldAddress}' with new: '{tempAddress}'");
                    }
                    catch (Exception)
                    {
                        _log.Warn($"Failed to replace email address for '{tempAddress}'");
                    }

                    // The comparison is against addresses that have already been replaced, so
                    // duplicates created by the replacement are caught too.
                    if (recipients.Any(g => g.Value.Equals(tempAddress, StringComparison.OrdinalIgnoreCase)))
                    {
                        _log.Warn($"Duplicate address found in header {tempAddress}");
                        continue;
                    }

                    recipients.Add(new NameValueStringPair { Name = getHeaderNameFunc(i), Value = tempAddress });
                }

                // The list is cleared only after all reads, because the getters read by index from
                // the live list.
                clearTo();
                recipients.ForEach(rec => addToFunc(rec.Name, rec.Value));
            }
        }

        /// <summary>
        /// Records a removal by adding a zero-byte attachment named after the original plus a
        /// suffix. Example: "report.pdf" removed by SanitizeMailHeaders becomes
        /// "report.pdf.removed.sanitize_headers". If configured, the message is also labelled as
        /// modified. A null message or an empty name does nothing.
        /// </summary>
        protected void AddRemovedAttachment(IInternalMailMessage emailMessage, string name, string extension = ".removed")
        {
            if (emailMessage != null && !string.IsNullOrEmpty(name))
            {
                byte[] zeroBytes = new byte[] { };
                emailMessage.AddDataAttachment(name + extension, zeroBytes);
                _log.Debug($"Removed attachment with same name in message {_messageId}");
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    emailMessage.AddLabel(_configuration.ModifiedMessagesLabel);
                }
            }
        }

        protected bool SaveDocument(IDbAccess dbAccess = null)
        {
            // The original size is counted before the save and regardless of its result. Exported
            // size in the statistics is counted only on success.
            _originalSize += this._document.FileSize;
            _log.Debug($"Set original size of message {_originalSize}");
            bool result = _document.Save();

            if (result)
            {
                _userStatistics.IncrementSizeExported(_document.FileSize);
            }

            return result;
        }

        /// <summary>
        /// Case-insensitive comparison. A null on either side means not the owner.
        /// </summary>
        public static bool IsAppointmentOwner(string from, string owner)
        {
            if (from == null || owner == null) return false;
            return from.Equals(owner, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Modes other than the two owned-appointment modes always allow migration. If from or
        /// owner is null, or the two match, the appointment is allowed. In owned-only mode a
        /// mismatch is skipped. In owned-and-external mode a mismatch is skipped when the delegate
        /// is known internal or the sender matches an internal domain; otherwise it is allowed.
        /// </summary>
        public static bool AllowOwnerMigration(Configuration configuration, string from, string owner, string userId,
            bool knownInternal)
        {
            if (configuration.OwnedAppointmentsOnlyMigration == OwnedAppointmentsOnlyMigration.OwnedAppointmentsOnly ||
                configuration.OwnedAppointmentsOnlyMigration ==
                OwnedAppointmentsOnlyMigration.OwnedAppointmentsAndExternal)
            {
                _log.Debug("From address '{0}'", from);
                _log.Debug("Owner '{0}'", owner);

                if (from != null && owner != null && !from.Equals(owner, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (configuration.OwnedAppointmentsOnlyMigration ==
                        OwnedAppointmentsOnlyMigration.OwnedAppointmentsOnly)
                    {
                        _log.Debug("Skipping the appointment, owner is not the user");
                        return false;
                    }
                    else if (configuration.OwnedAppointmentsOnlyMigration ==
                             OwnedAppointmentsOnlyMigration.OwnedAppointmentsAndExternal)
                    {
                        if (knownInternal)
                        {
                            _log.Debug("Skipping the appointment, activesync delegate is internal");
                            return false;
                        }

                        _log.Debug("Continuing with the appointment - checking domains");
                        // When no internal domains are configured, every non-owned appointment is
                        // treated as external and continues in this mode.
                        if (configuration.InternalAppointmentDomains.Count == 0)
                        {
                            _log.Debug("Continuing with the appointment, do not have any domains");
                            return true;
                        }

                        foreach (string domain in configuration.InternalAppointmentDomains)
                        {
                            if (from.EndsWith(domain, StringComparison.InvariantCultureIgnoreCase))
                            {
                                _log.Debug("Skipping the appointment, from domain is internal");
                                return false;
                            }
                        }

                        _log.Debug("Continuing with the appointment - confirmed external domain");
                    }
                }
                _log.Debug("Continuing with the appointment - confirmed internal migration");
            }

            return true;
        }

        /// <summary>
        /// Pre-save pass for mail: attachment and size fix-ups, then From, X-Received, domain and
        /// message-id adjustments. Nothing happens when there is no mail message or in
        /// deprovisioning mode. fromAttachment marks a message extracted from another message:
        /// HandleAttachments is skipped and a missing id is generated.
        /// </summary>
        public void PostProcessMessage(IUserStatistics statistics, UserConfiguration userConfiguration, bool fromAttachment = false)
        {
            if (_emailMessage == null || _configuration.IsDeprovisioningMode)
                return;

            // Can throw MessageTooLargeException from SanitizeMailHeaders. When it does, the steps
            // below do not run.
            PreProcessFixUps(statistics, _emailMessage, fromAttachment);
            // special case for attachments
            if (fromAttachment && String.IsNullOrEmpty(_emailMessage.MessageId))
            {
                _emailMessage.MessageId = MessageIdHelper.AutoGenerateId();
            }

            // sent from another mailbox
            bool removeFirstDomain = false;
            if (!_user.IsGroupOrPublicFolder() && _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleExchange)
            {
                removeFirstDomain = FixupToFromFields();
            }

            FixUpXReceivedHeader(_emailMessage);

            if (_configuration.DomainReplacementEmail)
            {
                ReplaceHeaderRecipients(_emailMessage.NumTo, index => _emailMessage.GetToName(index), index => _emailMessage.GetToAddr(index), () => _emailMessage.ClearTo(), (name, address) => _emailMessage.AddTo(name, address));
                ReplaceHeaderRecipients(_emailMessage.NumCC, index => _emailMessage.GetCcName(index), index => _emailMessage.GetCcAddr(index), () => _emailMessage.ClearCC(), (name, address) => _emailMessage.AddCC(name, address));
                ReplaceHeaderRecipients(_emailMessage.NumBcc, index => _emailMessage.GetBccName(index), index => _emailMessage.GetBccAddr(index), () => _emailMessage.ClearBcc(), (name, address) => _emailMessage.AddBcc(name, address));
                if (!removeFirstDomain)
                {
                    string fromAddress = _emailMessage.FromAddress;
                    DomainReplacer.ReplaceDomainAddreses(ref fromAddress, DomainReplacementType.Email, _configuration);
                    _emailMessage.FromAddress = fromAddress;
                }
            }

            // Gmail imports get the same id normalization as in SaveEmailMessage, except that the
            // co-op path below validates more strictly.
            if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleExchange || _configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleVault)
                NormalizeMessageIdForGmailImport(_emailMessage);

            _emailMessage.CharacterSet = _emailMessage.Charset;
            _emailMessage.InternalMessageId = _emailMessage.MessageId;
            _log.Debug("Post processed email message '{0}'", _emailMessage);

            // Adds Size here, whereas SaveEmailMessage adds MessageSize.
            _originalSize += _emailMessage.Size;
        }

        /// <summary>
        /// In co-op mode a missing message id always throws; ModifyMessages only changes the error
        /// text. Otherwise a helper normalizes the id and reports whether it had to invent one.
        /// Outside co-op mode the id is wrapped in angle brackets and given "@" + ImportDomain when
        /// it lacks '@'.
        /// </summary>
        protected void NormalizeMessageIdForGmailImport(IInternalMailMessage message)
        {
            ThrowIf.Argument.IsNull(message, "message");

            if (_configuration.IsCoop)
            {
                if (String.IsNullOrEmpty(message.MessageId))
                {
                    if (!_configuration.ModifyMessages)
                    {
                        throw new CoreExportException(
                            "ModifyMessages must be set to true to auto-generate values in null fields");
                    }
                    else
                    {
                        throw new CoreExportException("Message doesn't have MessageID. Please 'tag' your input with MessageID data.");
                    }
                }

                string oldMessageId = message.MessageId;
                bool isAutoGenerated;
                message.MessageId =
                    MessageIdHelper.NormalizeForGmailImport(oldMessageId, _configuration.ImportDomain,
                        out isAutoGenerated);
                if (isAutoGenerated)
                {
                    _log.Warn("Message ID {0} is malformed and will be replaced with {1}. Subject: '{2}'", oldMessageId,
                        message.MessageId, message.Subject);
                }
            }
            else
            {
                string messageId = message.MessageId;
                if (!messageId.StartsWith("<"))
                {
                    messageId = "<" + messageId;
                }

                if (!messageId.EndsWith(">"))
                {
                    messageId += ">";
                }

                // if message id has no domain or doesn't contain '@' character, add ImportDomain
                if (!messageId.Contains("@"))
                {
                    messageId = messageId.Insert(messageId.Length - 1,
                                                       "@" + _configuration.ImportDomain);
                }

                message.MessageId = messageId;
            }
        }

        /// <summary>
        /// Skipped in deprovisioning mode and for cloud-storage imports. Exclusions run first, so
        /// excluded attachments are neither offloaded nor counted toward the size check. Size
        /// sanitizing runs before renaming risky attachments.
        /// </summary>
        private void PreProcessFixUps(IUserStatistics statistics, IInternalMailMessage message, bool fromAttachment)
        {
            if (message == null || _configuration.IsDeprovisioningMode || _configuration.IsCloudStorageImport())
                return;

            RemoveExcludedAttachments(message);

            if (!fromAttachment && statistics != null)
            {
                HandleAttachments(statistics, _user, message);
            }

            SanitizeMailHeaders(message);
            FixupArchiveAttachments(message);
        }

        /// <summary>
        /// Rescans from index 0 after every successful removal, because dropping shifts the
        /// remaining indexes. Example: with .exe excluded, [a.txt, b.exe, c.exe] drops b.exe at
        /// index 1, rescans, drops c.exe at index 1, then a full pass finds nothing and the loop
        /// ends.
        /// </summary>
        void RemoveExcludedAttachments(IInternalMailMessage message)
        {
            // remove any excluded attachments
            if (_configuration.ExcludedAttachmentExtensions.Count > 0)
            {
                _log.Debug("Checking for excluded attachments on message {0}", message.Id);

                while (message.NumAttachments > 0)
                {

                    int i = 0;
                    for (; i < message.NumAttachments; i++)
                    {
                        string attachmentFileName = message.GetAttachmentFilename(i);
                        string extension = StringUtil.GetExtensionSafe(attachmentFileName);
                        if (!String.IsNullOrEmpty(extension))
                        {
                            // Configured extensions must include the leading dot, because one is
                            // added to the bare extension before the lookup.
                            extension = "." + extension;
                            if (_configuration.ExcludedAttachmentExtensions.Contains(extension))
                            {
                                _log.Debug("Found invalid attachment {0}", attachmentFileName);
                                int numAttachments = message.NumAttachments;
                                // A removal counts as done only if the call succeeds and the count
                                // drops by exactly one. Otherwise the scan moves on to the next
                                // index.
                                if (message.DropSingleAttachment(i) && message.NumAttachments == (numAttachments - 1))
                                {
                                    break;
                                }

                                _log.Warn("Failed to remove attachment {0}, retrying again..", attachmentFileName);
                            }
                        }
                    }

                    // A pass that reaches the end without removing anything, or an empty
                    // attachment list, ends the outer loop. Any attachment that failed to drop is
                    // left in place.
                    if ((i == message.NumAttachments) || (message.NumAttachments == 0))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Works only when documents migration is off. It reads the count from the held
        /// _emailMessage, which is the message PostProcessMessage passes in. When the size-strip
        /// option is on and the message exceeds the size limit, every attachment qualifies for
        /// offloading; otherwise size decides per attachment.
        /// </summary>
        private void HandleAttachments(IUserStatistics statistics, UserConfiguration userConfiguration,
            IInternalMailMessage message)
        {
            if (_emailMessage.NumAttachments == 0)
                return;

            if (_configuration.DocumentsMigrationType == DocumentMigrationType.None)
            {
                bool messageModified = false;

                try
                {
                    _log.Debug($"Message {message.Id} contains attachments");

                    bool stripAllAttachments = false;
                    if (_configuration.DocumentsStripAllWhenOversized)
                    {
                        int size = GetMessageSize(message);
                        if (size > _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
                        {
                            _log.Debug($"Message is too large with attachments - removing all");
                            stripAllAttachments = true;
                        }
                    }

                    // Shared across passes and advanced for every attachment checked through
                    // CheckAttachmentAsEmlObject, giving generated ids ending in _0, _1 and so on.
                    int sequenceNumber = 0;

                    // start removing attachments
                    while (message.NumAttachments > 0)
                    {
                        int i = 0;
                        for (; i < message.NumAttachments; i++)
                        {
                            // A true result means the attachment was dropped. The scan then
                            // restarts from index 0 because indexes have shifted. When dropping is
                            // off, every result is false and a single pass ends the loop.
                            messageModified = CheckAttachmentUsingWebApi(statistics, message, ref sequenceNumber, i,
                                stripAllAttachments, userConfiguration);

                            if (messageModified)
                            {
                                break;
                            }
                        }

                        if (i == message.NumAttachments)
                        {
                            break;
                        }

                        if (message.NumAttachments == 0)
                        {
                            return;
                        }
                    }
                }
                finally
                {
                    // messageModified holds the result of the most recent check only.
                    if (messageModified)
                    {
                        MemoryUtils.FlushMemory(true);
                    }
                }
            }
        }

        /// <summary>
        /// An attachment qualifies when stripping everything or when its size is at least the
        /// configured threshold. If ".eml" is in the extension list, any qualifying attachment is
        /// offloaded; otherwise only those with a listed extension are. Example: threshold 1000,
        /// size 1200 and ".pdf" listed means "scan.pdf" is offloaded.
        /// </summary>
        private bool CheckAttachmentUsingWebApi(IUserStatistics statistics, IInternalMailMessage message,
            ref int sequenceNumber, int i, bool stripAllAttachments, UserConfiguration userConfiguration)
        {
            string attachmentFileName = message.GetAttachmentFilename(i);
            int attachmentSize = message.GetAttachmentSize(i);

            if (stripAllAttachments ||
                 (attachmentSize >= _configuration.DocumentsAttachmentsOverSize))
            {
                if (_configuration.DocumentsEmailExtensions.Contains(".eml"))
                {
                    _log.Debug("Migrate attachment {0} as eml file", attachmentFileName);
                    return CheckAttachmentAsEmlObject(statistics, message, ref sequenceNumber, i, userConfiguration, attachmentFileName);
                }

                if (CheckAttachmentFileNameExtension(message, attachmentFileName))
                {
                    _log.Debug("Migrate attachment {0} with matching extension", attachmentFileName);
                    return CheckAttachmentAsEmlObject(statistics, message, ref sequenceNumber, i, userConfiguration, attachmentFileName);
                }
            }

            return false;
        }

        /// <summary>
        /// The extension gets a leading dot before the lookup. A name without an extension never
        /// matches.
        /// </summary>
        private bool CheckAttachmentFileNameExtension(IInternalMailMessage message, string attachmentFileName)
        {
            string extension = StringUtil.GetExtensionSafe(attachmentFileName);

            if (String.IsNullOrEmpty(extension))
                return false;


            extension = "." + extension;

            if (_configuration.DocumentsEmailExtensions.Contains(extension))
                return true;


            return false;
        }

        /// <summary>
        /// The attachment is always stored as a document first, and the sequence number advances
        /// even when that document already existed. It is removed from the message only when
        /// dropping is enabled, and the return value then tells HandleAttachments whether indexes
        /// shifted.
        /// </summary>
        private bool CheckAttachmentAsEmlObject(IUserStatistics statistics, IInternalMailMessage message,
            ref int sequenceNumber, int i, UserConfiguration userConfiguration, string attachmentFileName)
        {
            // store the attachment separately as a Document object, then drop the attachment
            SaveEmlObject(attachmentFileName, i, statistics, sequenceNumber++, userConfiguration);

            if (_configuration.DocumentsDropAttachments)
            {
                if (_configuration.LabelModifiedMessages && !string.IsNullOrEmpty(_configuration.ModifiedMessagesLabel))
                {
                    message.AddLabel(_configuration.ModifiedMessagesLabel);
                }

                var dropAttachment = message.DropSingleAttachment(i);
                _log.Debug($"Removed attachment {attachmentFileName}: '{dropAttachment}'");
                return dropAttachment;
            }

            return false;
        }

        /// <summary>
        /// The document id combines the message id, user id and sequence number, such as
        /// "emailattachment_&lt;id&gt;_&lt;user&gt;_0". Because the id is stable across runs, a
        /// rerun skips attachments already stored. Any exception is logged and rethrown, so
        /// PostProcessMessage stops.
        /// </summary>
        private void SaveEmlObject(string attachmentFileName, int i, IUserStatistics statistics, int sequenceNumber,
            UserConfiguration userConfiguration)
        {
            _log.Debug("Migrating attachment as .eml");

            InternalDocument document = null;
            string id = string.Format("emailattachment_{0}_{1}_{2}", _emailMessage.MessageId, _userId,
                sequenceNumber);
            try
            {
                if (!ItemHasBeenMigratedAlready_Document(id))
                {
                    var pureBytes = _emailMessage.GetAttachmentData(i);
                    document = new InternalDocument(_configuration, _userId, null)
                    {
                        Id = id,
                        FileBytes = pureBytes,
                        FileSize = pureBytes.Length,
                        OriginalLocation = _emailMessage.Id,
                        OriginalUriLocation = _emailMessage.Id
                    };


                    string displayedFolderName = _emailMessage.FolderName;

                    // With an oversized-attachments folder configured, the document goes under
                    // that path, followed by the message's folder when it has one. Otherwise the
                    // standard folder mapping is used.
                    if (!string.IsNullOrEmpty(_configuration.OversizedAttachmentsFolder))
                    {
                        string customPath = MessageLabelHelper.GetReplacedOversizedAttachmentsFolder(_configuration,_user);

                        if (!String.IsNullOrEmpty(displayedFolderName))
                        {
                            displayedFolderName = customPath + "/" + displayedFolderName;
                        }
                        else
                        {
                            displayedFolderName = customPath;
                        }
                        document.FolderNames = new List<string> { displayedFolderName };
                    }
                    else
                    {
                        document.FolderNames = InternalDocument.SetFolderNames(_configuration, new List<string> { displayedFolderName }, userConfiguration);
                    }

                    document.Title = attachmentFileName;
                    document.FileName = attachmentFileName;
                    document.StreamType = DocumentLocationType.EmailAttachment;
                    document.Created = _emailMessage.EmailDate;
                    document.LastModified = _emailMessage.EmailDate;
                    document.Save();

                    _originalSize += document.FileSize;


                    _log.Debug("Message attachment complete");
                    // Size and a success result are recorded once Save returns without throwing.
                    _userStatistics.IncrementSizeExported(pureBytes.Length);

                    ItemResult.SaveDocumentExportResult(_configuration, statistics, id, _userId, "File Attachment Migration Success: " + attachmentFileName, null, ItemResult.RESULT_SUCCESS);
                }
                else
                {
                    _log.Debug($"Id {id} already exported. The attachment {attachmentFileName} skipped");
                }
            }
            catch (Exception ex)
            {
                _log.Warn(ex, "Receieved the following exception: {0} and could not save document to db",
                    ex.Message);

                throw;
            }
        }



        /// <summary>
        /// An X-Received header built from the Date header is added only when HasHeaderMatching
        /// finds no match for "." on that key. EnsureDateHeader may first create the Date header.
        /// </summary>
        private static void FixUpXReceivedHeader(IInternalMailMessage message)
        {
            if (!message.HasHeaderMatching(XHeaders.XReceivedKey, ".", true))
            {
                string rh = EnsureDateHeader(message);
                message.AddHeaderField(XHeaders.XReceivedKey, "for fake@relay.example / " + rh);
            }
        }
        /// <summary>
        /// Result = True, indicates that the sender fields of a sent message were handled
        /// </summary>
        bool FixupToFromFields()
        {
            // Applies only to sent messages when ModifySentAddress is on. An empty From is set to
            // the user's primary address. A different From is replaced with "Given Family
            // <address>" when both names exist, or the bare address otherwise. A From that already
            // matches is left alone. All three cases return true.
            if (_emailMessage.IsSent && _configuration.ModifySentAddress)
            {
                string fromAddress = _emailMessage.FromAddress;
                string userPrimaryEmail = GoogleAddressUtil.GetEmail(_user, _configuration, Direction.Import);
                if (String.IsNullOrEmpty(fromAddress))
                {
                    _log.Debug($"'From' was not present in the message, setting the value to GW mailbox '{userPrimaryEmail}'");
                    _emailMessage.AddHeaderField("From", userPrimaryEmail);
                }
                else if (!fromAddress.Equals(userPrimaryEmail, StringComparison.InvariantCultureIgnoreCase))
                {
                    if (_emailMessage.IsSent &&
                        !(string.IsNullOrEmpty(_user.GivenName) || String.IsNullOrEmpty(_user.FamilyName)))
                    {
                        _log.Debug($"'From' was not empty, replacing to indicate this item was sent:'{userPrimaryEmail}'");
                        _emailMessage.AddHeaderField("From",
                                    $"{_user.GivenName} {_user.FamilyName} <" + userPrimaryEmail + ">");
                    }
                    else
                    {
                        _log.Debug($"Could not set a name in 'From', replacing address in header  instead to indicate this item was sent:'{userPrimaryEmail}'");
                        _emailMessage.AddHeaderField("From", userPrimaryEmail);
                    }
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Steps in order: the co-op id requirement, optional repairs when ModifyMessages is on,
        /// internal date and subject, chat detection, then the date-range filter, whose result is
        /// returned.
        /// </summary>
        protected bool CheckRequiredFields(IInternalMailMessage emailMessage, string domain, bool insertedToFromHeaders = false, bool skipIsChatCheck = false)
        {
            if ((_configuration.IsCoop) && string.IsNullOrEmpty(emailMessage.MessageId))
            {
                throw new CoreExportException("Message doesn't have MessageID. Please 'tag' your input with MessageID data.");
            }
            if (_configuration.ModifyMessages && !_configuration.IsDeprovisioningMode)
            {
                // The generated GUID id has no angle brackets and no domain.
                if (String.IsNullOrEmpty(emailMessage.MessageId))
                    emailMessage.MessageId = Guid.NewGuid().ToString();

                if (String.IsNullOrEmpty(emailMessage.From))
                {
                    ApplyFromOverride(emailMessage, domain);
                }

                if (!_configuration.IsExchangeWsImport())
                {
                    // An invalid From is kept as the display name with angle brackets removed, and
                    // the address becomes "corrupted_" plus the domain. Example: "<bad" becomes
                    // name "bad" and address "corrupted_" + domain.
                    if (!StringUtil.IsValidEmail(emailMessage.FromAddress))
                    {
                        emailMessage.FromName =
                            emailMessage.FromAddress.Replace("<", String.Empty).Replace(">", String.Empty);
                        emailMessage.FromAddress = "corrupted_" + domain;
                    }

                    if (String.IsNullOrEmpty(emailMessage.FromName))
                    {
                        emailMessage.FromName = emailMessage.FromAddress;
                    }
                }

                // When a message has no To recipients and the caller has not inserted headers, the
                // user's import address is added as the recipient.
                if (emailMessage.NumTo == 0 && !insertedToFromHeaders)
                    emailMessage.AddTo(_userId,
                        AsUserEmailHelper.ImportExportAsEmailAddress(_userId, domain, false));
            }

            if (emailMessage.InternalDate == DateTimeUtility.EpochTime)
            {
                emailMessage.InternalDate = emailMessage.EmailDate;
            }

            if (!String.IsNullOrEmpty(emailMessage.Subject))
            {
                emailMessage.InternalSubject = emailMessage.Subject;
            }

            // Only a message not yet flagged as chat is re-evaluated, so an existing true flag is
            // never cleared here.
            if (!emailMessage.IsChat)
            {
                emailMessage.IsChat = MailFilter.IsChatMail(_configuration, _user.ExportObjectType, emailMessage, skipIsChatCheck);
            }

            return MailFilter.CheckMessageDateIsInRange(_configuration, emailMessage);
        }

        private void ApplyFromOverride(IInternalMailMessage emailMessage, string domain)
        {
            emailMessage.FromAddress = AsUserEmailHelper.ImportExportAsEmailAddress(_userId,
                domain, false);
        }

        /// <summary>
        /// A message under the size limit is left alone. An oversized message throws unless
        /// ModifyMessages is on. Otherwise attachments are removed from index 0, each replaced by a
        /// zero-byte placeholder, until the message fits, 20 passes are used or no attachment is
        /// left.
        /// </summary>
        void SanitizeMailHeaders(IInternalMailMessage message)
        {
            _log.Debug($"SanitizeMailHeaders for {_messageId}");
            if (GetMessageSize(message) < _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                return;
            }
            if (!_configuration.ModifyMessages && GetMessageSize(message) >=
                _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                _log.Warn($"Sanitizing mail headers will break message {_messageId}, it's too big to import");
                throw new MessageTooLargeException(
                    "ModifyMessages must be set to true to resize the items in the subsequent calls");
            }

            const int maximumRetries = 20;
            int retryCount = 0;
            while (GetMessageSize(message) >= _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()) && retryCount < maximumRetries)
            {
                retryCount++;
                _log.Debug($"Looking to scrub message headers to resize the message {_messageId}");
                if (message.NumAttachments >= 1)
                {
                    string name = message.GetAttachmentFilename(0);
                    message.DropSingleAttachment(0);
                    AddRemovedAttachment(message, name, ".removed.sanitize_headers");
                    _log.Debug($"Attachment {name} was removed in message {_messageId}");
                    if (message.NumAttachments == 0)
                    {
                        break;
                    }

                    continue;

                }

                // Reached when the message is still too large but has no attachment left to
                // remove.
                _log.Warn($"Email {_messageId} is too huge due to 'Date' headers only, skipping the message");
                throw new MessageTooLargeException(
                    "Failed to remove all attachments and scrub message headers to resize the message");
            }

            // retryCount above zero means the loop ran. If the message is still too large after
            // it, the item is rejected.
            if (retryCount > 0 && GetMessageSize(message) >=
                _configuration.GetMaxMessageSize(_user.IsGroupOrPublicFolder()))
            {
                _log.Warn($"Once headers have been sanitized and removed, email '{_messageId}' is still too big. Skipping the email");
                throw new MessageTooLargeException(
                    "Message is too large to import, message headers and attachments have been removed. Skipping the message.");
            }
        }

        /// <summary>
        /// The size is recomputed on every call, so each loop check above sees the effect of the
        /// previous removal.
        /// </summary>
        int GetMessageSize(IInternalMailMessage message)
        {
            return message.GetSize();
        }

        /// <summary>
        /// Case-sensitive suffix test, so callers lower-case the name first. Example: "report.pdf"
        /// matches ".pdf", and "archive.tar.z" matches ".z".
        /// </summary>
        protected bool IsBadFileExtension(string fileName)
        {
            foreach (string ext in _badFileExtensions)
            {
                if (fileName.EndsWith(ext))
                {
                    _log.Debug($"Bad ext found '{fileName}' in message {_messageId}");
                    return true;
                }
            }
            return false;
        }

        protected bool IsZipFileExtension(string fileName)
        {
            foreach (string ext in _zipFileExtensions)
            {
                if (fileName.EndsWith(ext))
                {
                    _log.Debug($"Zip ext found '{fileName}' in message {_messageId}");
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true at the first risky entry found. Any exception while reading, such as data
        /// that is not a valid archive, ends the scan with false, so the attachment is not flagged.
        /// </summary>
        protected bool ProcessZipFile(MemoryStream ms)
        {
            _log.Debug($"Opening a zip for message {_messageId}");
            try
            {
                using (ZipInputStream stream = new ZipInputStream(ms))
                {
                    ZipEntry entry;
                    while ((entry = stream.GetNextEntry()) != null)
                    {
                        if (ProcessZipEntry(entry))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // swallow exceptions
            }

            return false;
        }

        /// <summary>
        /// Directory entries are ignored. An entry is flagged when its lower-cased name has a risky
        /// or archive extension, so nested archives are flagged by name without being opened.
        /// </summary>
        protected bool ProcessZipEntry(ZipEntry entry)
        {

            _log.Debug($"Processing zip entry in message {_messageId}");
            if (!entry.IsDirectory)
            {
                string name = entry.Name.ToLower();

                if (IsBadFileExtension(name) || IsZipFileExtension(name))
                {
                    return true;
                }
            }

            return false;
        }


        /// <summary>
        /// A label is created only when full folder labels are on and labels are not exploded. In
        /// every other case an empty string is returned and nothing is saved.
        /// </summary>
        public static string SaveLabelWithArchiveStructure(Configuration configuration, UserConfiguration user, IInternalMailMessage message, string userId)
        {
            if ((configuration.CreateAllFolderLabels) && (!configuration.ExplodeLabels))
            {
                string labelName = GetFullFolderName(configuration, user, message);
                SaveLabel(configuration, userId, labelName);
                return labelName;
            }

            return String.Empty;
        }

        /// <summary>
        /// Creates the label only if it does not exist yet, so repeated calls for the same folder
        /// are harmless. A null or empty name does nothing.
        /// </summary>
        public static void SaveLabel(Configuration configuration, string userId, string folderName)
        {
            if (!String.IsNullOrEmpty(folderName))
            {
                var label = new InternalLabel(configuration, userId)
                {
                    UserId = userId,
                    LabelName = folderName
                };

                if (!label.Exists())
                {
                    _log.Debug("Saving label {0}", folderName);
                    label.Save();
                }
            }
        }

        /// <summary>
        /// Without archive structure, the message's own folder name is returned. With it, the
        /// configured base gets a special-folder suffix and then the folder name, unless this is a
        /// Google-to-Google migration. Example: base "Archive" and a sent message in "Projects"
        /// from a non-Google source give "Archive/Sent/Projects".
        /// </summary>
        public static string GetFullFolderName(Configuration configuration, UserConfiguration user, IInternalMailMessage message)
        {
            string labelName = message.FolderName;
            if (configuration.ArchiveFolderStructure)
            {
                labelName = MessageLabelHelper.GetReplacedArchiveFolderStructureName(configuration, user);

                if (configuration.ArchiveFolderStructure)
                {
                    if (message.IsInbox)
                    {
                        labelName += "/Inbox";
                    }
                    else if (message.IsSent)
                    {
                        labelName += "/Sent";
                    }
                    else if (message.IsDraft)
                    {
                        labelName += "/Drafts";
                    }
                    else if (message.IsTrash)
                    {
                        labelName += "/Trash";
                    }
                }

                if ((!PlatformHelper.IsGoogleExport(configuration.MigrationPlatform))
                    && (!String.IsNullOrEmpty(message.FolderName)))
                {
                    labelName = labelName + "/" + message.FolderName;
                }
                else if ((PlatformHelper.IsGoogleExport(configuration.MigrationPlatform))
                    && (!PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport))
                    && (!String.IsNullOrEmpty(message.FolderName)))
                {
                    labelName = labelName + "/" + message.FolderName;
                }
            }

            return labelName;
        }

        /// <summary>
        /// Runs only with ModifyMessages and MigrateAttachments on, for Google imports. Risky
        /// names, and archives whose entries are risky, get ".export" appended to the lower-cased
        /// name. Example: "Setup.EXE" becomes "setup.exe.export".
        /// </summary>
        private void FixupArchiveAttachments(IInternalMailMessage message)
        {
            if (_configuration.ModifyMessages && _configuration.MigrateAttachments && (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleExchange))
            {
                _log.Debug($"Fixing up the ext for potentially bad attachments in message {_messageId}");
                for (int i = 0; i < message.NumAttachments; i++)
                {
                    bool addExt = false;
                    string name = message.GetAttachmentFilename(i).ToLower();
                    if (IsBadFileExtension(name))
                    {
                        addExt = true;
                    }
                    else if (IsZipFileExtension(name))
                    {
                        using (MemoryStream ms = new MemoryStream(message.GetAttachmentData(i)))
                        {
                            if (ProcessZipFile(ms))
                            {
                                addExt = true;
                            }
                        }
                    }

                    if (addExt)
                    {
                        name += ".export";
                        message.SetAttachmentFilename(i, name);
                    }
                }
            }
        }

        /// <summary>
        /// Save AddressBook with given name and userId
        /// </summary>
        public static void SaveAddressBook(Configuration configuration, string userId, string name)
        {
            // Reuses the id of an existing address book with the same details and saves with true.
            // Otherwise a new one is saved.
            InternalAddressBook addressBook = new InternalAddressBook(configuration, userId)
            {
                UserId = userId,
                Name = name
            };

            string sourceId = addressBook.GetExistingId();
            if (sourceId == null)
            {
                addressBook.Save();
            }
            else
            {
                addressBook.Id = sourceId;
                addressBook.Save(true);
            }
        }

        /// <summary>
        /// Decides whether an item id should still be exported. A null id returns false. An id
        /// already in the in-run set returns false. An id found in migration history gets an
        /// already-migrated result and returns false. Because the id is added to the set before the
        /// history check, a history hit is also remembered in the set.
        /// </summary>
        public static bool ContinueMigration(Configuration configuration, string id, HybridSet<string> ids, MessageType messageType, IUserStatistics statistics, string userId)
        {
            if (id == null)
            {
                _log.Warn("Nothing to export for {0}", messageType);
                return false;
            }
            else
            {
                if (ids != null)
                {
                    if (!ids.Add(id))
                    {
                        _log.Debug($"Metadata for {id} is already exported, skipping this metadata");
                        return false;
                    }
                }

                if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(configuration, userId, id))
                {
                    _log.Debug($"Item {id} is already exported (exists in DB), skipping this metadata");
                    ItemResult.SaveAlreadyMigratedResult(configuration, statistics, id, userId, messageType, true, true, "Item has already been migrated");
                    return false;
                }
                else
                {
                    return true;
                }
            }

        }

        public static void SaveItemError(ItemResultExport itemResult, string messageId, MessageType type, Exception ex, IUserStatistics statistics = null)
        {
            // Delegates to the wider overload with HTTP status 500 and the exception's message.
            SaveItemError(itemResult, messageId, type, (int)HttpStatusCode.InternalServerError, ex.Message, ex, statistics);
        }

        public static ItemResultExport GetItemResultExport(Configuration configuration, string id, string userId, MessageType type)
        {
            // DetailedType is the enum name as text; for example, MessageType.Mail gives "Mail".
            return new ItemResultExport(configuration, userId)
            {
                Id = id,
                UserId = userId,
                DetailedType = type.ToString()
            };
        }

        /// <summary>
        /// Builds a folder document and stores it in _document, replacing whatever was held there.
        /// Nothing is persisted here. The parent folder path is trimmed of slashes, so
        /// "/Shared/Docs/" becomes "Shared/Docs".
        /// </summary>
        public InternalDocument CreateDestinationFolder(DocumentLocationType streamType, string folderName, string parentFolder,
            string parentId, string originalLocation, SharePointDocumentLibrary listDetail = null)
        {
            ThrowIf.Argument.IsNull(streamType, "streamType");
            ThrowIf.Argument.IsEmpty(folderName, "folderName");
            ThrowIf.Argument.IsNull(parentFolder, "parentFolder");
            ThrowIf.Argument.IsNull(parentId, "parentId");
            ThrowIf.Argument.IsEmpty(originalLocation, "originalLocation");


            _document = new InternalDocument(_configuration, _userId, null)
            {
                Title = folderName,
                FileName = folderName,
                ParentFolders = new List<string> { parentId },
                FolderNames = new List<string> { parentFolder.Trim('/') },
                Id = _messageId,
                OriginalLocation = originalLocation,
                OriginalUriLocation = "/",
                FileBytes = new byte[] { },
                AclList = new List<AclItem>(),
                StreamType = streamType,
                IsFolder = true,
                SharePointDocumentLibraryTitle = listDetail == null ? new List<SharePointDocumentLibrary>(0) : new List<SharePointDocumentLibrary> { listDetail },
                IsDestinationFolderPath = true
            };

            return _document;
        }

        public InternalDocument CreateTopLevelDocument(DocumentLocationType streamType, SharePointDocumentLibrary listDetail = null)
        {
            // The top-level folder's id and name come from configuration helpers for the current
            // user. The folder hangs under the "root" parent and, like CreateDestinationFolder,
            // replaces _document without saving it.
            string topLevelFolderId = FolderUtils.GenerateTopLevelFolderId(_configuration, _user);

            string topLevelFolderName = MessageLabelHelper.GetReplacedTopLevelFolder(_configuration, _user);

            _document = new InternalDocument(_configuration, _userId, null)
            {
                Title = topLevelFolderName,
                FileName = topLevelFolderName,
                ParentFolders = new List<string> { "root" },
                Id = _messageId,
                OriginalLocation = topLevelFolderId,
                OriginalUriLocation = "/",
                FileBytes = new byte[] { },
                AclList = new List<AclItem>(),
                StreamType = streamType,
                IsFolder = true,
                SharePointDocumentLibraryTitle = listDetail == null ? new List<SharePointDocumentLibrary>(0) : new List<SharePointDocumentLibrary> { listDetail },
                IsTopLevelFolder = true
            };

            return _document;
        }
        #endregion
    }

}
