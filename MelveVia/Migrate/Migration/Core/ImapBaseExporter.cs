/*
 * Exports a user's mail from an IMAP server: it logs in, lists the mailboxes to sort them into
 * special and normal folders, then selects each folder, searches it by the configured date range
 * and walks the matching messages. Each message has its header fetched for a message id and a date
 * check. It is skipped if migration history or the destination already holds it, and is otherwise
 * downloaded and handed to an item exporter that the subclass supplies. Subclasses also supply the
 * host, authentication, retry limit and exception type. All calls share one connection wrapper,
 * which failed searches, selects and fetches tear down and rebuild through Reconnect, reselecting
 * the last mailbox.
 */
using Chilkat;
using CsvHelper.Configuration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;

namespace MelveVia.Migrate.Migration.Core
{
    public abstract class ImapBaseExporter : IDisposable
    {
        protected readonly Configuration _configuration;
        protected readonly UserConfiguration _userConfiguration;
        protected readonly IUserStatistics _statistics;
        protected readonly Interfaces.IImportMonitor _monitor;
        /// <summary>
        /// Composite ids (message id, a semicolon, then the import name) already handed to an item
        /// exporter by this instance; a message met again in another folder is skipped in
        /// ProcessFullMessage.
        /// </summary>
        protected readonly HybridSet<string> _exportedIds = new(false);
        /// <summary>
        /// Ordinary folders found by ListFolders, keyed by name with type None; key and value are
        /// swapped into type-then-name pairs when they are processed.
        /// </summary>
        protected readonly Dictionary<String, ImapSpecialFolderType> _normalFolders = new();
        /// <summary>
        /// Special folder type to mailbox name; the empty initializer is replaced in the
        /// constructor by the service's mappings, which ListFolders then updates from server flags.
        /// </summary>
        protected readonly Dictionary<ImapSpecialFolderType, string> _specialFolders = new();
        protected readonly bool _useValuesFromConfig;
        /// <summary>
        /// SPECIAL-USE flags searched for in each LIST line, so system folders are recognised
        /// whatever their display name.
        /// </summary>
        protected readonly ReadOnlyDictionary<ImapSpecialFolderType, string> _specialUseFolders =
            new(new Dictionary<ImapSpecialFolderType, string>
                {
                    { ImapSpecialFolderType.All, "\\All" },
                    { ImapSpecialFolderType.Drafts, "\\Drafts" },
                    { ImapSpecialFolderType.SentItems, "\\Sent" },
                    { ImapSpecialFolderType.Deleted, "\\Trash" },
                });

        /// <summary>The LIST pattern that matches every mailbox at every level.</summary>
        public const string MailboxWildcard = "*";

        /// <summary>
        /// Second switch, together with the configuration's ImapAutoMessageIds, that lets
        /// GetMessageId generate an id for messages without a Message-Id header.
        /// </summary>
        protected readonly bool _autoGenerateMessageIds;
        /// <summary>
        /// Shared connection wrapper; Reconnect replaces it with a new instance, so callers must
        /// not keep their own reference to it.
        /// </summary>
        protected ImapWrapper? _imap;
        /// <summary>
        /// Last mailbox selected successfully; CheckLogin reselects it after a reconnect so later
        /// searches and fetches act on the same folder.
        /// </summary>
        protected string _selectedMailbox = null;
        protected int _savedCount = 0;
        /// <summary>
        /// Set by CheckUseSpecialAccess when the CAPABILITY reply advertises SPECIAL-USE.
        /// </summary>
        protected bool _hasSpecialUse = false;

        protected abstract string ImapHostName { get; }
        /// <summary>
        /// Bounds every retry loop here: the search and fetch helpers allow up to MaxRetryCount + 2
        /// attempts, and SelectMailbox up to MaxRetryCount + 1.
        /// </summary>
        protected abstract int MaxRetryCount { get; }
        protected abstract Exception GetExporterException(string errorMessage);
        /// <summary>
        /// Its return value is not used; callers check IsLoggedIn afterwards.
        /// </summary>
        protected abstract bool AuthenticateImap(string user);
        protected abstract IImapItemExporter GetItemExporter(Configuration configuration, UserConfiguration userConfiguration, string itemId, MessageType messageType);

        /// <summary>
        /// Statistics and monitor may be null here. A null monitor turns off the destination checks
        /// and import tracking, while a null statistics object makes ProcessFolders throw. The
        /// wrapper is created but not connected; connecting happens lazily at the first Login.
        /// </summary>
        public ImapBaseExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, Interfaces.IImportMonitor monitor, IImapSpecialFolderService specialFolderService, bool useValuesFromConfig, bool autoGenerateMessageIds)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _userConfiguration = userConfiguration ?? throw new ArgumentNullException(nameof(userConfiguration));
            _statistics = statistics;
            _monitor = monitor;
            _useValuesFromConfig = useValuesFromConfig;
            _autoGenerateMessageIds = autoGenerateMessageIds;

            if (specialFolderService == null)
            {
                throw new ArgumentNullException(nameof(specialFolderService));
            }
            _specialFolders = specialFolderService.GetMappings();
            InitialiseImap();
        }

        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Logs in and returns every name from the LIST reply, including \Noselect and excluded
        /// folders; as a side effect it fills the special and normal folder maps.
        /// </summary>
        public virtual List<string> TestConnection()
        {
            if (!Login(_userConfiguration.ExportName))
            {
                throw GetExporterException("An error occured while testing your connection to the server " + _imap.LastResponse);
            }

            return ListFolders();
        }

        public virtual void ProcessFolders()
        {
            _logger.Debug("ImapBaseExporter.ProcessFolders");

            // Checked first because every item result below reports into statistics.
            if (_statistics == null)
            {
                var errorMsg = "Exporter not configured correctly, _statistics not set, cannot create correct item export reports.";
                _logger.Warn(errorMsg);
                throw GetExporterException(errorMsg);
            }

            if (!Login(_userConfiguration.ExportName))
            {
                var loginError = "An error occured while processing folders " + _imap.LastResponse;
                _logger.Warn(loginError);
                throw GetExporterException(loginError);
            }

            // Fills the special and normal folder lists that are processed below
            ListFolders();
            _statistics.UpdateStatus("Finished searching folders", MigrationState.InProgress);

            // Special folders go before normal folders; the pairs are copied into a list before
            // any folder is processed.
            ProcessSelectedFolders(_specialFolders.Select(f => new KeyValuePair<ImapSpecialFolderType, string>(f.Key, f.Value)).ToList());

            // Normal folder entries are stored name-to-None, so key and value are swapped into the
            // same type-then-name shape.
            ProcessSelectedFolders(_normalFolders.Select(f => new KeyValuePair<ImapSpecialFolderType, string>(f.Value, f.Key)).ToList());

            if (_monitor != null)
            {
                // Called once, after every folder has been processed.
                _monitor.ProcessStoredIds(_statistics, MessageType.Mail);
            }
            _logger.Debug("ImapBaseExporter.ProcessFolders complete");
        }

        public void Dispose()
        {
            if (_imap != null)
            {
                _logger.Trace("Disposing ");
                DisconnectAndDisposeImap();
                _logger.Trace("Disposed");
            }
        }

        private void ProcessSelectedFolders(List<KeyValuePair<ImapSpecialFolderType, string>> selectedFolders)
        {
            
            foreach (var folder in selectedFolders)
            {
                ProcessSelectedFolder(folder.Key, folder.Value);
            }
        }

        /// <summary>
        /// Empty names and folders rejected by the folder rules are skipped silently. A mailbox
        /// that still cannot be selected after its retries is recorded as an export warning and
        /// does not stop the run. Otherwise the date search result is processed and disposed when
        /// done.
        /// </summary>
        private void ProcessSelectedFolder(ImapSpecialFolderType folderType, string folderName)
        {
            if (string.IsNullOrEmpty(folderName))
            {
                return;
            }
            if (!ImapFolderHelper.AllowFolderMigration(_configuration, folderName, _specialFolders))
            {
                return;
            }

            _logger.Debug("Found folder: {0}", folderName);

            if (!SelectMailbox(folderName))
            {
                var selectMailboxWarning = "An error occured while selecting mailbox " + folderName + " - " + StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                _logger.Warn(selectMailboxWarning);
                ItemResult.SaveExportWarning(_configuration, _statistics, null, MessageType.Folder, _userConfiguration.ImportName, selectMailboxWarning);
            }
            else
            {
                _logger.Debug("getSearchMessages");
                using (var set = GetSearchMessageSet(folderName))
                {
                    _logger.Debug("Found {0} messages based on the search criteria", set.Count);
                    ProcessMessages(set, folderType, folderName);
                }
            }
            _logger.Debug("Completed processing folder: {0}", folderName);
        }

        /// <summary>
        /// Builds a fresh wrapper; the constructor and Reconnect both call it, so every reconnect
        /// reapplies these settings. With config values, the SSL flag, port and both timeouts come
        /// from configuration; otherwise SSL on port 993 is used with the wrapper's default
        /// timeouts.
        /// </summary>
        protected void InitialiseImap()
        {
            _imap = new ImapWrapper();

            if (_useValuesFromConfig)
            {
                _imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                _imap.PeekMode = true;
                _imap.Ssl = _configuration.ImapSSL;
                _imap.Port = _configuration.ImapServerPort;
                _imap.ConnectTimeout = _configuration.ImapServerConnectTimeout;
                _imap.ReadTimeout = _configuration.ImapServerReadTimeout;
            }
            else
            {
                _imap.UnlockComponent("YOUR_CHILKAT_UNLOCK_CODE");
                _imap.PeekMode = true;
                _imap.Ssl = true;
                _imap.Port = 993;
            }
        }

        /// <summary>
        /// Any exception from logout, disconnect or dispose is swallowed, so teardown never throws
        /// into Dispose or Reconnect.
        /// </summary>
        protected void DisconnectAndDisposeImap()
        {
            try
            {
                _imap.Logout();
                _imap.Disconnect();
                _imap.Dispose();
                _imap = null;
            }
            catch (Exception)
            {
                // Nothing much we can do here.
            }
        }

        /// <summary>
        /// Resolves ImapHostName to an IP address before connecting; the method is virtual, so
        /// subclasses can replace this resolution step.
        /// </summary>
        protected virtual void ConnectImap()
        {
            _logger.Debug("Connecting to imap host");
            var address = HostNameResolver.GetIPAddressFromHostName(ImapHostName);
            _logger.Trace("Found ip address {0} from host name {1}", address, ImapHostName);
            ConnectImap(address);
        }

        /// <summary>
        /// Throws the exporter's exception on an empty address or a failed connect, putting the
        /// formatted library error text in the message.
        /// </summary>
        protected void ConnectImap(string address)
        {

            if (string.IsNullOrEmpty(address))
            {
                throw GetExporterException("The ImapAddress was not set to a configured value" + address);
            }

            if (!_imap.Connect(address))
            {
                var connectError = "An error occured while connecting to the server " + address + ", " + StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                _logger.Warn(connectError);
                throw GetExporterException(connectError);
            }
            else
            {
                _logger.Debug("Connected to Imap Server");
            }

        }

        /// <summary>
        /// Connects and authenticates only as needed, then throws if still not logged in. When
        /// selectMailbox is true and a mailbox was selected before, that mailbox is reselected,
        /// because a new IMAP session starts with none selected. On a first call with no prior
        /// selection it does nothing more.
        /// </summary>
        protected void CheckLogin(string userName, bool selectMailbox = true)
        {
            if (!_imap.IsConnected())
            {
                ConnectImap();
            }

            if (!_imap.IsLoggedIn())
            {
                AuthenticateImap(userName);
            }

            if (!_imap.IsLoggedIn())
            {
                throw GetExporterException("Unable to authenticate with IMAP server, please check login credentials");
            }

            if (selectMailbox)
            {
                if (!string.IsNullOrEmpty(_selectedMailbox) && !SelectMailbox(_selectedMailbox))
                {
                    throw GetExporterException("Unable to select existing mailbox");
                }
            }
        }

        /// <summary>
        /// Full teardown and rebuild used by the retry paths: a 100 ms pause, disposal of the old
        /// wrapper, a new wrapper with the same settings, then login and optional reselection. It
        /// goes through CheckLogin rather than Login, so CAPABILITY is not sent again.
        /// </summary>
        protected void Reconnect(bool selectMailbox = true)
        {
            _logger.Debug($"Complete reconnect being performed, disconnecting and logging out then reconnecting");
            Thread.Sleep(100);
            DisconnectAndDisposeImap();
            InitialiseImap();
            CheckLogin(_userConfiguration.ExportName, selectMailbox);
            _logger.Debug($"Reconnect Completed");
        }

        /// <summary>
        /// Returns early when already logged in. Otherwise it connects if needed and sends
        /// CAPABILITY before authenticating. Success needs both an OK in the last response and a
        /// logged-in state, because the result of AuthenticateImap itself is ignored.
        /// </summary>
        protected bool Login(string userName)
        {
            _logger.Debug("Login");
            if (_imap.IsLoggedIn())
            {
                _logger.Debug("Check login is logged in already as {0}", _imap.LoggedInUser);
                return true;
            }
            if (!_imap.IsConnected())
            {
                ConnectImap();
            }
            CheckUseSpecialAccess();
            if (!_imap.IsLoggedIn())
            {
                AuthenticateImap(userName);
                _logger.Debug("Authenticate {0},{1}", _imap.IsLoggedIn(), _imap.LastResponse);
            }
#pragma warning disable S2589 // Boolean expressions should not be gratuitous false; IsLoggedIn stateful login
            var response = _imap.LastResponse.Contains("OK") && _imap.IsLoggedIn();
            _logger.Debug("Login result - {0}", response);
            return response;
        }

        /// <summary>
        /// Sends a raw CAPABILITY command and records whether SPECIAL-USE appears anywhere in the
        /// reply; Login calls it only when the session is not yet authenticated.
        /// </summary>
        private void CheckUseSpecialAccess()
        {
            var response = _imap.SendRawCommand("CAPABILITY\r\n");
            _logger.Info("CAPABILITY:{0}", response);
            if (response.IndexOf("SPECIAL-USE") > -1)
            {
#pragma warning restore S2589 // Boolean expressions should not be gratuitous false
                _hasSpecialUse = true;
            }
        }

        /// <summary>
        /// Per-message pipeline: header and date check, memory check, history and destination
        /// checks, existence check, then download and hand-off. Any check that fails ends the work
        /// for this message without throwing, so the folder loop moves on to the next index.
        /// </summary>
        protected virtual void ProcessServerMessage(MessageSet set, int index, ImapSpecialFolderType specialFolder, string folderName)
        {
            if (IsMessageValid(set, index, out var messageId))
            {
                MemoryUtils.CheckMemoryAvailableToPerformOperation(_configuration, _logger, messageId);
                var mail = GetInternalMailMessage(messageId);
                if (mail != null)
                {
                    if (!mail.Exists())
                    {
                        // A failed download yields null, which SendMessageToProcess logs and
                        // drops.
                        var mailByteArray = TryDownloadMessage(set, index, messageId);
                        SendMessageToProcess(mailByteArray, specialFolder, folderName, messageId, null, DateTime.Now);
                        return;
                    }
                    _logger.Debug("Skipping {0}, message already exists", messageId);
                }
            }
        }

        /// <summary>
        /// The composite id is built first; for example message id &lt;a1@host&gt; and import name
        /// user1 give &lt;a1@host&gt;;user1. It is checked against ids exported in this run, so a
        /// message seen in two folders is exported once. A new item counts as a success only if
        /// both ProcessMailMessage and Save succeed. An item the exporter reports as already
        /// processed is still reported as a success, carrying the exists code.
        /// </summary>
        protected virtual void ProcessFullMessage(IInternalMailMessage mail, ImapSpecialFolderType specialFolder, string folderName, string messageId, List<string> labels, DateTime startTime)
        {
            _logger.Debug("Processing message {0} in folder {1}", messageId, folderName);
            var itemResult = new ItemResultExport(_configuration, _userConfiguration.ImportName);
            var itemId = messageId;
            try
            {
                var sentDate = mail.GetDateTime();
                itemResult.UserId = _userConfiguration.ImportName;
                itemResult.Details = $"Date: {sentDate}, Subject: {mail.Subject}";
                itemResult.DetailedType = MessageType.Mail.ToString();
                itemId = itemId + ";" + _userConfiguration.ImportName;
                _logger.Debug("Exporting item {0}", itemId);
                itemResult.Id = itemId;
                // Duplicates return without any item result or statistics change.
                if (!_exportedIds.Add(itemId))
                {
                    _logger.Debug("Skipping {0}, already exported", itemId);
                    return;
                }

                var success = true;
                using (var itemExporter = GetItemExporter(_configuration, _userConfiguration, itemId, MessageType.Mail))
                {
                    if (!itemExporter.ItemHasBeenProcessed(_userConfiguration.ImportName))
                    {
                        if (itemExporter.ProcessMailMessage(mail, specialFolder, folderName, messageId, _statistics, 0) && itemExporter.Save(true, null))
                        {
                            _savedCount++;
                        }
                        else
                        {
                            // A failed process or save leaves success false, so neither the item
                            // result nor the success counter is written here.
                            success = false;
                        }
                    }
                    else
                    {
                        itemResult.Code = ItemResult.RESULT_SUCCESS_EXISTS;
                        itemResult.Reason = "Item already processed";
                    }

                    if (success)
                    {
                        itemResult.Save(true);
                        _statistics.EmailExportSuccess++;
                        if (_monitor != null)
                        {
                            _monitor.CheckImport(itemId, itemExporter.OriginalSize, _statistics, MessageType.Mail, null);
                        }
                    }
                }
            }
            catch (ImportThreadException)
            {
                // Import thread exceptions propagate and end the export; any other exception below
                // fails only this item.
                throw;
            }
            catch (Exception ex)
            {
                _statistics.EmailExportFailure++;
                ItemExporterBase.SaveItemError(itemResult, itemId, MessageType.Mail, ex, null);
            }
        }

        /// <summary>
        /// Sends LIST "" "*" and parses each untagged LIST line; other lines, such as the tagged
        /// completion, are ignored. Every parsed name is returned, but only selectable,
        /// non-excluded names are classified. INBOX in any case maps to the literal INBOX, and a
        /// name whose line carries a special-use flag overwrites that type's mapping. Remaining
        /// names become normal folders unless they already appear, compared without case, as a
        /// special folder name.
        /// </summary>
        protected virtual List<string> ListFolders()
        {
            _logger.Debug("Listing folders");
            var folders = new List<string>();
            var listResponse = _imap.SendRawCommand("LIST \"\" \"*\"\r\n");
            if (string.IsNullOrWhiteSpace(listResponse))
            {
                throw GetExporterException("Unable to list folders: " + StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText));
            }

            foreach (var listEntry in listResponse.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                _logger.Debug(listEntry);
                if (!listEntry.StartsWith("* LIST"))
                {
                    _logger.Trace("Ignoring response line {0}", listEntry);
                    continue;
                }

                var folderName = GetFolderNameFromListEntry(listEntry);
                if (string.IsNullOrEmpty(folderName))
                {
                    _logger.Trace("No folder name found in {0}", listEntry);
                    continue;
                }

                folders.Add(folderName);
                // \Noselect folders cannot be selected, and exact-name exclusions are dropped
                // here; wildcard exclusions are applied later by ImapFolderHelper.
                if (listEntry.Contains("\\Noselect") || _configuration.ExcludedFolders.Contains(folderName))
                {
                    _logger.Trace("Skipping folder {0}", listEntry);
                }
                else if (folderName.Equals("INBOX", StringComparison.InvariantCultureIgnoreCase))
                {
                    _logger.Trace("Found inbox {0}", folderName);
                    if (_specialFolders.ContainsKey(ImapSpecialFolderType.Inbox))
                    {
                        _specialFolders[ImapSpecialFolderType.Inbox] = "INBOX";
                    }
                    else
                    {
                        _specialFolders.Add(ImapSpecialFolderType.Inbox, "INBOX");
                    }
                }
                else
                {
                    var folderType = DetectSpecialFolderFromEntry(listEntry);
                    if (folderType != ImapSpecialFolderType.None)
                    {
                        if (!_specialFolders.ContainsKey(folderType))
                        {
                            _specialFolders.Add(folderType, folderName);
                            _logger.Trace("Add new type special folder {0}, {1}", folderType, folderName);
                        }
                        else
                        {
                            // A later line with the same flag replaces an earlier or configured
                            // mapping, so the last match wins.
                            _specialFolders[folderType] = folderName;
                            _logger.Trace("Set special folder {0} to {1}", folderType, folderName);
                        }
                    }
                    else if (!ContainsFolderName(folderName) && !_normalFolders.ContainsKey(folderName))
                    {
                        _normalFolders.Add(folderName, ImapSpecialFolderType.None);
                        _logger.Trace("Add normal folder {0}", folderName);
                    }
                }
            }
            _logger.Debug("Finished listing folders");
            return folders;
        }

        /// <summary>
        /// Searches the selected mailbox with the date filter built from the configuration. A null
        /// result or an exception triggers a full reconnect and a recursive retry. With
        /// MaxRetryCount 3, the calls run with retryCount 0 to 4, and a fifth failure throws.
        /// </summary>
        protected MessageSet GetSearchMessageSet(string folder, int retryCount = 0)
        {
            MessageSet messageSet = null;
            try
            {
                var filter = _configuration.ToImapFilterString();
                _logger.Debug("Finding matching messages in mailbox {0}, criteria {1}", folder, filter);
                messageSet = _imap.Search(filter, false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to run search, falling back to slower client-side matching");
                messageSet = null;
            }
            if (messageSet == null)
            {
                var errorText = StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                if (retryCount > MaxRetryCount)
                {
                    throw GetExporterException("Unable to run search [GetSearchMessageSet]: " + errorText);
                }
                _logger.Warn("Failed to run search [GetSearchMessageSet], retrying - {0}", errorText);
                // Reconnect reselects _selectedMailbox, which the preceding successful
                // SelectMailbox set to this folder, so the retried search runs against it.
                Reconnect();
                return GetSearchMessageSet(folder, retryCount + 1);
            }
            return messageSet;
        }

        /// <summary>
        /// Retries a failed select after a backoff, and reconnects without reselection only when
        /// the session has been lost. The assignment inside the condition runs before the retry
        /// check, so with MaxRetryCount 3 there are at most four select attempts. Only a successful
        /// select updates _selectedMailbox.
        /// </summary>
        protected bool SelectMailbox(string folderName)
        {
            _logger.Debug("Selecting Mailbox {folderName}, message count {_imap.NumMessages}", folderName, _imap.NumMessages);
            int retry = 0;
            bool selected = false;
            while (!(selected = _imap.SelectMailbox(folderName)) && retry < MaxRetryCount)
            {
                _logger.Debug("Failed to select Mailbox {0}, last response: {1}", folderName, _imap.LastResponse);
                RetryHelper.Backoff(retry++, 200, 20000);
                if (!_imap.IsConnected() || !_imap.IsLoggedIn())
                {
                    // Passing false stops CheckLogin from reselecting the previous mailbox; the
                    // loop itself selects folderName next.
                    Reconnect(false);
                }
            }
            _logger.Debug("Selected Mailbox {0}, message count {1}", folderName, _imap.NumMessages);
            if (selected)
            {
                _selectedMailbox = folderName;
            }
            return selected;
        }

        /// <summary>
        /// Fetches the header for the UID looked up at index in the set. On a null result or an
        /// exception it backs off, reconnects and recurses, throwing once retryCount exceeds
        /// MaxRetryCount, so it never returns null.
        /// </summary>
        protected Email DownloadHeader(MessageSet newSet, int index, int retryCount = 0)
        {
            Email partialEmail = null;
            var uid = _imap.GetUid(newSet, index);
            try
            {
                partialEmail = _imap.FetchSingleHeader(uid, false);
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to fetch single header for uid {0}", uid);
                partialEmail = null;
            }
            if (partialEmail == null)
            {
                var headerErrorText = StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                if (retryCount > MaxRetryCount)
                {
                    throw GetExporterException($"Unable to download mail headers for uid {uid} - {headerErrorText}");
                }
                _logger.Warn("Failed to download mail headers for uid {0} - {1}, retrying", uid, headerErrorText);
                RetryHelper.Backoff(retryCount, 200, 30000);
                Reconnect();
                return DownloadHeader(newSet, index, retryCount + 1);
            }
            return partialEmail;
        }

        /// <summary>
        /// Follows the same retry shape as DownloadHeader, but for the full MIME bytes. If
        /// FetchSingle returns null, calling GetMimeBinary on it throws, and that is caught and
        /// retried like any other failure.
        /// </summary>
        protected byte[] DownloadMessage(MessageSet newSet, int index, int retryCount = 0)
        {
            var uid = _imap.GetUid(newSet, index);
            byte[] mailByteArray = null;
            try
            {
                mailByteArray = _imap.FetchSingle(uid, false).GetMimeBinary();
            }
            catch (Exception ex)
            {
                _logger.Warn(ex, "Unable to fetch message for uid {0}", uid);
                mailByteArray = null;
            }
            if (mailByteArray == null)
            {
                var retrieveErrorText = StringUtil.GetFormattedImapErrorMessage(_imap.LastErrorText);
                if (retryCount > MaxRetryCount)
                {
                    throw GetExporterException($"Unable to download message for uid {uid} - {retrieveErrorText}");
                }
                _logger.Warn("Failed to download message for uid {0} - {1}, retrying", uid, retrieveErrorText);
                RetryHelper.Backoff(retryCount, 200, 30000);
                Reconnect();
                return DownloadMessage(newSet, index, retryCount + 1);
            }
            return mailByteArray;
        }

        /// <summary>
        /// Walks the set from the last index down to 0. It waits about 20 ms after each message,
        /// flushes memory whenever the index is a multiple of 25, and flushes once more at the end.
        /// For 60 messages, indices 59 to 0 are processed with flushes at 50, 25 and 0, then the
        /// final flush.
        /// </summary>
        protected void ProcessMessages(MessageSet set, ImapSpecialFolderType specialFolder, string folderName)
        {
            for (int index = set.Count - 1; index > -1; index--)
            {
                ProcessServerMessage(set, index, specialFolder, folderName);

                Thread.CurrentThread.Join(20);
                if ((index % 25) == 0)
                {
                    MemoryUtils.FlushMemory(true);
                }
            }
            MemoryUtils.FlushMemory(true);
        }

        /// <summary>
        /// Returns true only for a message whose header downloads, which has or is given a message
        /// id, and whose sent date passes the configured range. Download failures and missing ids
        /// are recorded as item export failures; a date outside the range returns false without a
        /// record here.
        /// </summary>
        protected bool IsMessageValid(MessageSet set, int index, out string messageId)
        {
            messageId = null;
            Email partialEmail;
            try
            {
                partialEmail = DownloadHeader(set, index);
            }
            catch (Exception ex)
            {
                ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Mail, ex.Message, _statistics);
                return false;
            }
            if (partialEmail == null)
            {
                var headerWarning = $"Failed to get email header for uid {set.GetId(index)}";
                _logger.Warn(headerWarning);
                ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Mail, headerWarning, _statistics);
                return false;
            }

            messageId = GetMessageId(partialEmail);
            if (messageId == null)
            {
                var noMessageIdWarning = $"Failed to get messageId for uid {set.GetId(index)}";
                _logger.Warn(noMessageIdWarning);
                ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Mail, noMessageIdWarning, _statistics);
                return false;
            }

            var sentDate = EmailUtils.GetEmailDateTimeFromChilkat(partialEmail, true);
            if (!MailFilter.CheckMailDateIsInRange(_configuration, messageId, partialEmail.Subject, sentDate))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the mail record with the same composite id that ProcessFullMessage uses. When
        /// migration history or the destination already holds that id, it saves an already-migrated
        /// result and returns null. History is checked first, so its reason is the one recorded
        /// when both match.
        /// </summary>
        protected IInternalMailMessage GetInternalMailMessage(string messageId)
        {
            var mail = MailMessageFactory.Create(_configuration, _userConfiguration.ImportName);
            mail.Id = messageId + ";" + _userConfiguration.ImportName;
            mail.MessageId = messageId;
            mail.UserId = _userConfiguration.ImportName;

            if (DIProvider.Resolve<IMigrationHistoryWorkerManager>().HadHistoryResult(_configuration, _userConfiguration.ImportName, mail.Id))
            {
                _logger.Debug("Skipping {0}, item result already exists", mail.Id);
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, mail.Id, _userConfiguration.ImportName, MessageType.Mail, true, true, "Migration History");
                return null;
            }

            // The destination check is skipped when no monitor was supplied.
            if (_monitor != null && _monitor.HadDestinationItem(MessageType.Mail, mail.Id))
            {
                _logger.Debug("Skipping {0}, item already exists", mail.Id);
                ItemResult.SaveAlreadyMigratedResult(_configuration, _statistics, mail.Id, _userConfiguration.ImportName, MessageType.Mail, true, true, "Destination Check");
                return null;
            }
            return mail;
        }

        protected byte[] TryDownloadMessage(MessageSet set, int index, string messageId)
        {
            _logger.Debug("Downloading mail for {0}", messageId);
            byte[] mailByteArray;
            try
            {
                mailByteArray = DownloadMessage(set, index);
            }
            catch (Exception ex)
            {
                ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Mail, ex.Message, _statistics);
                return null;
            }
            return mailByteArray;
        }

        /// <summary>
        /// Uses the Message-Id header. Only when that header is missing, and both the configuration
        /// flag and the constructor flag allow it, is an id generated from the header. Otherwise
        /// null is returned and IsMessageValid rejects the message.
        /// </summary>
        protected string GetMessageId(Email partialEmail)
        {
            var messageId = partialEmail.GetHeaderField("Message-Id");
            if (messageId == null && _configuration.ImapAutoMessageIds && _autoGenerateMessageIds)
            {
                messageId = MessageIdHelper.AutoGenerateId(partialEmail);
            }
            return messageId;
        }

        /// <summary>
        /// Takes the text after the last double quote of a LIST line and decodes IMAP modified
        /// UTF-7; a trailing "N" or closing quote is trimmed and the offset of 1 or 2 skips the
        /// characters before the name.
        /// </summary>
        protected string GetFolderNameFromListEntry(string xlistEntry)
        {
            // For * LIST (\HasNoChildren) "/" "Sent Items" the closing quote is trimmed, so the
            // last quote left is the opening one and offset 1 yields Sent Items. For * LIST
            // (\HasNoChildren) "/" INBOX the last quote closes the delimiter, and offset 2 skips
            // it and the space to yield INBOX.
            string mailbox = null;
            var startSubstring = 1;
            if (xlistEntry.EndsWith("N"))
            {
                mailbox = xlistEntry.Substring(0, xlistEntry.Length - 1);
            }
            else if (xlistEntry.EndsWith("\""))
            {
                mailbox = xlistEntry.Substring(0, xlistEntry.Length - 1);
            }
            else
            {
                mailbox = xlistEntry;
                startSubstring = 2;
            }

            return IMAPUTF7Decoder.Decode(mailbox.Substring(mailbox.LastIndexOf('\"') + startSubstring));
        }

        /// <summary>
        /// Parses the downloaded MIME bytes into a new mail object and passes it on; null or empty
        /// data is logged as a warning and the message is dropped.
        /// </summary>
        protected virtual void SendMessageToProcess(byte[] mailByteArray, ImapSpecialFolderType specialFolder, string folderName, string messageId, List<string> labels, DateTime startTime)
        {
            if (mailByteArray != null && mailByteArray.Any())
            {
                var mail = MailMessageFactory.Create(_configuration, _userConfiguration.ImportName);
                mail.SetFromMimeBytes(mailByteArray);
                ProcessFullMessage(mail, specialFolder, folderName, messageId, labels, startTime);
            }
            else
            {
                _logger.Warn("Mail message with id {0} download complete, but no data available", messageId);
            }
        }

        /// <summary>
        /// Looks at flags returned by the server to determine whether a folder is one fo the special use system ones. This is easier to get right than relying on
        /// people's names of folders which can be anything.
        /// </summary>
        /// <param name="xlistEntry"></param>
        /// <returns></returns>
        private ImapSpecialFolderType DetectSpecialFolderFromEntry(string xlistEntry)
        {
            // Returns the first flag found anywhere in the line, compared without case, or None
            // when no flag matches.
            foreach (var specialFolderRecord in _specialUseFolders)
            {
                if (xlistEntry.IndexOf(specialFolderRecord.Value, StringComparison.OrdinalIgnoreCase) > -1)
                {
                    return specialFolderRecord.Key;
                }
            }

            return ImapSpecialFolderType.None;
        }

        /// <summary>
        /// Case-insensitive match against every mapped special folder name, including the
        /// configured mappings.
        /// </summary>
        private bool ContainsFolderName(string folderName)
        {
            foreach (var specialFolder in _specialFolders.Values)
            {
                if (specialFolder.Equals(folderName,StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
