/*
 * Exports per-account GroupWise settings for one user into internal records: the default
 * signature, account delegates and mail rules, each behind its own configuration switch. Each
 * export builds an item id from the user id, adding positions for delegates and rule actions. When
 * the migration history manager reports a result for that id, it records an already-migrated
 * result and skips the item. Converted items are saved as InternalSignature, InternalDelegateUser
 * or InternalFilter and reported through ItemResult. Exceptions are caught per item and per
 * collection and reported as failures. The COM collections and items fetched along the way go to
 * ComObjectReleaseUtil.Release in finally blocks, and the three public exports only read the
 * constructor fields, so their call order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.GroupWise
{
    internal class GroupWiseUserItemExporter
    {
        private static NLog.Logger _logger = NLog.LogManager.GetLogger("GroupWiseUserItemExporter");
        /// <summary>
        /// The GroupWise account whose signature, rights and rules are read. ExportAccountRules
        /// also casts it to Account9, so filters export only when it supports that interface.
        /// </summary>
        private Interop.GroupwareTypeLibrary.Account8 _account = null;
        /// <summary>
        /// Part of every item id and stored as UserId on each saved record, so it has to be the
        /// same across runs for history skipping to match.
        /// </summary>
        private string _userId = null;
        private Configuration _configuration = null;
        /// <summary>
        /// Resolved once in the constructor and may be null. When it is null, every export method
        /// skips the history check and exports all items again.
        /// </summary>
        private readonly IMigrationHistoryWorkerManager _migrationHistoryManager = null;

        public GroupWiseUserItemExporter( Configuration configuration, Interop.GroupwareTypeLibrary.Account8 account, string userId )
        {
            _configuration = configuration;
            _account = account;
            _userId = userId;

            _migrationHistoryManager = DIProvider.Resolve<IMigrationHistoryWorkerManager>();
        }

        /// <summary>
        /// Exports the account's default signature as one InternalSignature. It does nothing unless
        /// GroupWiseSignature is set. No result at all is recorded when the account is null,
        /// auto-display is off, the default signature is missing or empty, or its type is neither
        /// HTML nor ASCII. Only an exception produces a failure result.
        /// </summary>
        public void ExportUserSignature( IUserStatistics statistics )
        {
            if( _configuration.GroupWiseSignature )
            {
                _logger.Debug( "Exporting user signature" );

                // One fixed id per user, so once a signature has a history result it is skipped on
                // every later run.
                string itemId = $"AccountSignature_{_userId}";

                // Skipping returns before the try block, so no COM object has been fetched yet.
                if( _migrationHistoryManager != null )
                {
                    if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                    {
                        _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                        // Create already migrated result only
                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId,
                                                                MessageType.eSigned, true, true, "Already Migrated" );
                        return;
                    }
                }

                // Declared outside the try so the finally can release whatever was obtained,
                // including on the early returns inside it.
                Interop.GroupwareTypeLibrary.Signatures signatures = null;
                Interop.GroupwareTypeLibrary.Signature defaultSignature = null;
                try
                {
                    _logger.Debug( "Process Signature" );

                    if( _account == null )
                    {
                        _logger.Warn( "Signature Account is null" );
                        return;
                    }

                    // Both start empty. An unrecognised signature type leaves both empty, so the
                    // save step below is skipped with no result recorded.
                    string htmlSig = string.Empty;
                    string textSig = string.Empty;

                    _logger.Debug( "Signature display flag is set to: {AccountSignatureDisplayFlag}", _account.SignatureDisplayFlag );

                    // With auto-display set to none, the signature is not exported and no result
                    // is saved.
                    if( _account.SignatureDisplayFlag != Interop.GroupwareTypeLibrary.SignatureAutoDisplayConstants.egwSignAutoDisplayNone )
                    {
                        signatures = _account.Signatures;
                        _logger.Debug( "Obtained signature collection" );
                        if( signatures == null )
                        {
                            _logger.Warn( "Signature collection is null" );
                            return;
                        }

                        // Get default signature
                        defaultSignature = signatures.GetDefault();
                        _logger.Debug( "Obtained default signature" );

                        if( defaultSignature == null )
                        {
                            _logger.Warn( "Default signature is null" );
                            return;
                        }

                        // Body is a byte array, and an empty array is treated the same as a
                        // missing body.
                        if( defaultSignature.Body == null || !defaultSignature.Body.Any() )
                        {
                            _logger.Warn( "Default signature body is null" );
                            return;
                        }

                        _logger.Debug( "Signature Type: {GwSigType}", defaultSignature.Type );
                        // Get Signature - two styles
                        if( defaultSignature.Type == Interop.GroupwareTypeLibrary.SignatureTypeConstants.egwSignatureTypeHTML )
                        {
                            _logger.Debug( "Raw signature:\n{SigBody}", Encoding.UTF8.GetString(defaultSignature.Body) );

                            // These are double encoded instances that need to be manually replaced
                            List<KeyValuePair<string, string>> replacements = new List<KeyValuePair<string, string>>
                            {
                                new KeyValuePair<string, string>( "=E2=80=9E", "=E2=80=90" ), // such an arbitrary/bizarre decoding issue
                            };
                            // GetMimeHtml turns the raw body into HTML and is given the
                            // replacement pairs along with it. The list holds a single pair.
                            htmlSig = defaultSignature.Body.GetMimeHtml( replacements );
                        }
                        else if( defaultSignature.Type == Interop.GroupwareTypeLibrary.SignatureTypeConstants.egwSignatureTypeASCII )
                        {
                            // An ASCII signature only fills textSig and leaves htmlSig empty. The
                            // save check below accepts either one.
                            textSig = Encoding.UTF8.GetString( defaultSignature.Body );
                        }

                        _logger.Debug( "Html Signature: {HtmlSig}", htmlSig );
                        _logger.Debug( "Text Signature: {TextSig}", textSig );

                        // Only the HTML form is limited. The exception is caught below and
                        // reported as a failure, and no InternalSignature is saved; an ASCII
                        // signature of any length passes this check.
                        if (htmlSig.Length > 2000)
                        {
                            throw new GroupWiseExporterException($"Signatures longer than 2000 characters cannot be migrated");
                        }

                        if (!string.IsNullOrEmpty(htmlSig) || !string.IsNullOrEmpty(textSig))
                        {
                            // AutoAddSignature is the string form of a bool. It is "True" only
                            // when the display flag is egwSignAutoDisplayAll, and any other flag
                            // that got past the check above gives "False".
                            var internalSignature = new InternalSignature(_configuration) { Id = itemId, UserId = _userId, Value = textSig,
                                                                                            HtmlSignature = htmlSig,
                                                                                            AutoAddSignature = ( _account.SignatureDisplayFlag == Interop.GroupwareTypeLibrary.SignatureAutoDisplayConstants.egwSignAutoDisplayAll ).ToString() };
                            internalSignature.Save();

                            // A null exception together with RESULT_SUCCESS marks the signature as
                            // exported. The same id is what the history check looks up on later
                            // runs.
                            ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, "Account Signature", null, ItemResult.RESULT_SUCCESS);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn(ex, "Error exporting signature: {ExMessage}", ex.Message);
                    ItemResult.SaveOtherExportResult(_configuration, statistics, itemId, _userId, "Account Signature", ex, ItemResult.RESULT_FAILURE);
                }
                finally
                {
                    // Runs on every exit path, including the early returns, so references never
                    // assigned are passed as null.
                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.Signatures>(ref signatures);
                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.Signature>(ref defaultSignature);
                }
            }
        }

        /// <summary>
        /// Exports each entry of the account's rights collection as an InternalDelegateUser. It
        /// runs only when GroupWiseDelegateUsers is set and the account is not proxied. Each entry
        /// has its own try/catch, so one bad entry is reported as a failure while the loop carries
        /// on. An error outside the loop, such as reading the collection, is reported once under
        /// AccountDelegates_{userId}.
        /// </summary>
        public void ExportAccountDelegates( IUserStatistics statistics )
        {
            if( _configuration.GroupWiseDelegateUsers )
            {
                _logger.Debug( "Exporting account delegates" );

                _logger.Debug( "Proxied account: {AccountProxied}", _account.Proxied );
                if( !_account.Proxied )
                {
                    Interop.GroupwareTypeLibrary.AccountRightsCollection rights = null;
                    try
                    {
                        // The collection is fetched inside the try so the finally below can
                        // release it even when a later step throws.
                        rights = _account.AccountRights;

                        _logger.Debug( "Got AccountRightsCollection" );
                        if( rights == null )
                        {
                            _logger.Warn( "AccountRightsCollection is null" );
                            return;
                        }

                        _logger.Debug( "Iterating AccountRightsCollection with count of: {AccountRightsCount}", rights.Count );

                        // GroupWise collections are indexed from 1, so the loop runs from 1
                        // through Count. For a Count of 3 it visits items 1, 2 and 3.
                        for( int i = 1; i < rights.Count + 1; i++ )
                        {
                            string email = null;
                            // The id comes from the entry's position. If the collection order
                            // changes between runs, history matching follows positions rather than
                            // particular delegates.
                            string itemId = $"AccountDelegate_{i}_{_userId}";

                            if (_migrationHistoryManager != null)
                            {
                                if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                                {
                                    _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                                    ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.eSigned, true, true, "Already Migrated");
                                    // Only this delegate is skipped. The filter export below
                                    // skips single actions the same way.
                                    continue;
                                }
                            }

                            try
                            {
                                // Prime the internal delegate user with item/user id
                                InternalDelegateUser internalAccountDelegate = new InternalDelegateUser(_configuration) { Id = itemId, UserId = _userId };

                                Interop.GroupwareTypeLibrary.AccountRights rights2 = null;
                                try
                                {
                                    rights2 = rights.Item(i);
                                    // Entries with no address, or with all eight rights flags
                                    // false, are passed over without any record or result.
                                    if( rights2 != null && rights2.Address != null && HasAnyRights( rights2 ) )
                                    {
                                        _logger.Debug( "AccountRights ReadMailPhone: {RightsReadMailPhone}", rights2.ReadMailPhone );
                                        _logger.Debug( "AccountRights WriteMailPhone: {RightsWriteMailPhone}", rights2.WriteMailPhone );
                                        _logger.Debug( "AccountRights ReadAppointments: {RightsReadAppointments}", rights2.ReadAppointments );
                                        _logger.Debug( "AccountRights WriteAppointments: {RightsWriteAppointments}", rights2.WriteAppointments );
                                        _logger.Debug( "AccountRights ReadNotes: {RightsReadNotes}", rights2.ReadNotes );
                                        _logger.Debug( "AccountRights WriteNotes: {RightsWriteNotes}", rights2.WriteNotes );
                                        _logger.Debug( "AccountRights ReadTasks: {RightsReadTasks}", rights2.ReadTasks );
                                        _logger.Debug( "AccountRights WriteTasks: {RightsWriteTasks}", rights2.WriteTasks );
                                        _logger.Debug( "AccountRights.EmailAddress : {RightsAddressEmailAddress}", rights2.Address.EmailAddress );

                                        // Set email var so we can use it in an exception
                                        email = rights2.Address.EmailAddress;

                                        string resolvedAssistant = null;
                                        _logger.Debug( "Attempting to resolve delegate to ImportName" );
                                        // A delegate that GetDelegate cannot match to a known user
                                        // is also dropped without a record or a result. Only
                                        // resolved delegates ever report success.
                                        if( GroupWiseUserResolver.GetDelegate( _configuration, email, ref resolvedAssistant ) )
                                        {
                                            _logger.Debug( "Found ImportName: {ResolvedAddress}", resolvedAssistant );

                                            // The stored value is the resolved target address, not
                                            // the GroupWise address read above.
                                            internalAccountDelegate.Value = resolvedAssistant;

                                            // Each folder level comes from its read/write pair
                                            // through GetPermissionLevel. For example,
                                            // ReadAppointments true with WriteAppointments false
                                            // gives Folder_Visible for the calendar.
                                            internalAccountDelegate.CalendarFolderPermissionLevel
                                                = GetPermissionLevel( rights2.ReadAppointments, rights2.WriteAppointments );

                                            internalAccountDelegate.InboxFolderPermissionLevel
                                                = GetPermissionLevel( rights2.ReadMailPhone, rights2.WriteMailPhone );

                                            internalAccountDelegate.TasksFolderPermissionLevel
                                                = GetPermissionLevel( rights2.ReadTasks, rights2.WriteTasks );

                                            internalAccountDelegate.NotesFolderPermissionLevel
                                                = GetPermissionLevel( rights2.ReadNotes, rights2.WriteNotes );

                                            // Saved only after the value and all four folder
                                            // levels are set.
                                            internalAccountDelegate.Save();

                                            _logger.Debug( "InboxFolderPermissionLevel for '{ResolvedAddress}' is '{DelegateUserInboxFolderPermissionLevel}'", resolvedAssistant,
                                                           internalAccountDelegate.InboxFolderPermissionLevel );

                                            // Only if we have a resolved user do we report success
                                            ItemResult.SaveOtherExportResult( _configuration, statistics, itemId, _userId, $"Account Delegate: {resolvedAssistant}", null, ItemResult.RESULT_SUCCESS );
                                        }
                                    }
                                }
                                finally
                                {
                                    // This finally runs before the catch below, so the entry is
                                    // released even when resolving or saving throws.
                                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.AccountRights>(ref rights2);
                                }
                            }
                            catch (Exception ex)
                            {
                                _logger.Warn( ex, "Error exporting individual account delegate: {ExMessage}", ex.Message );
                                // email is still null when the failure came before the address was
                                // read, so the description falls back to an unknown address.
                                ItemResult.SaveOtherExportResult( _configuration, statistics, itemId, _userId, email == null ? "Account Delegate: Unknown address" : $"Account Delegate: {email}", ex, ItemResult.RESULT_FAILURE );
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _logger.Warn( ex, $"Error exporting account delegates: {ex.Message}" );
                        // This id differs from the per-entry ids, so a collection-level failure is
                        // reported apart from individual delegate results.
                        ItemResult.SaveOtherExportResult( _configuration, statistics, $"AccountDelegates_{_userId}", _userId, "Account Delegates", ex, ItemResult.RESULT_FAILURE );
                    }
                    finally
                    {
                        ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.AccountRightsCollection>(ref rights);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a read/write pair to a folder level, with write taking precedence. write=true gives
        /// Default whatever read is, read alone gives Folder_Visible, and neither gives None.
        /// </summary>
        private static InternalDelegateUser.DelegateFolderPermissionLevel GetPermissionLevel( bool read, bool write )
        {
            if( write )
            {
                return InternalDelegateUser.DelegateFolderPermissionLevel.Default; // Write
            }
            else if( read )
            {
                return InternalDelegateUser.DelegateFolderPermissionLevel.Folder_Visible; // Read
            }
            else
            {
                return InternalDelegateUser.DelegateFolderPermissionLevel.None; // None
            }
        }

        /// <summary>
        /// True when any one of the eight read/write flags for mail/phone, appointments, tasks or
        /// notes is set. An entry with all eight false is not exported.
        /// </summary>
        private static bool HasAnyRights( Interop.GroupwareTypeLibrary.AccountRights rights )
        {
            return rights.WriteMailPhone || rights.ReadMailPhone ||
                   rights.WriteAppointments || rights.ReadAppointments ||
                   rights.WriteTasks || rights.ReadTasks ||
                   rights.WriteNotes || rights.ReadNotes;
        }

        /// <summary>
        /// Turns the account's mail rules into InternalFilter records that hold a query string. It
        /// runs only when GroupWiseFilters is set and MigrationPlatform is GroupWise80 or later.
        /// Each action of each rule is its own item. Actions become filters only if their type maps
        /// to a FilterType other than None and the rule is enabled for received mail on new items.
        /// The rule's filter text is split into conditions and AND/OR joiners, and BuildRule
        /// renders each condition into the query.
        /// </summary>
        public void ExportAccountRules( IUserStatistics statistics )
        {
            if( _configuration.GroupWiseFilters && _configuration.MigrationPlatform >= MigrationPlatformExport.GroupWise80 )
            {
                _logger.Debug( "Exporting account rules/filters" );

                Interop.GroupwareTypeLibrary.Rules rules = null;
                // The same account seen through the Account9 interface, which exposes Rules and
                // MailBox.
                Interop.GroupwareTypeLibrary.Account9 account = null;

                try
                {
                    // If the account does not implement Account9, the cast throws and the outer
                    // catch reports a single failure under AccountFilters_{userId}.
                    account = (Interop.GroupwareTypeLibrary.Account9)_account;
                    rules = account.Rules;
                    _logger.Debug( "Obtained rules" );
                    if( rules == null )
                    {
                        _logger.Warn( "Rules is null" );
                        return;
                    }

                    _logger.Debug( "Processing {RulesCount} rules", rules.Count );
                    // Rules and their actions are both 1-based COM collections, hence the loops
                    // from 1 through Count.
                    for( int i = 1; i < rules.Count + 1; i++ )
                    {
                        Interop.GroupwareTypeLibrary.Rule rule = null;
                        Interop.GroupwareTypeLibrary.RuleActions ruleActions = null;
                        // This try has no catch. An exception while fetching a rule or its actions
                        // goes to the outer catch and ends the loop over the remaining rules.
                        try
                        {
                            rule = rules.Item( i );
                            FilterType filterType = FilterType.None;

                            ruleActions = rule.Actions;
                            // A rule without an actions collection is skipped with no result. The
                            // finally still releases the rule.
                            if( ruleActions == null )
                            {
                                _logger.Warn( "RuleActions is null" );
                                continue;
                            }

                            _logger.Debug( "Processing {RulesCount} rules", rules.Count );
                            for( int j = 1; j < ruleActions.Count + 1; j++ )
                            {
                                // One id per rule position and action position. For example, the
                                // second action of the first rule is
                                // AccountFilter_1_Action_2_{userId}.
                                string itemId = $"AccountFilter_{i}_Action_{j}_{_userId}";

                                if (_migrationHistoryManager != null)
                                {
                                    if (_migrationHistoryManager.HadHistoryResult(_configuration, _userId, itemId))
                                    {
                                        _logger.Debug("Item with id '{ItemId}' has already been migrated, skipping", itemId);
                                        ItemResult.SaveAlreadyMigratedResult(_configuration, statistics, itemId, _userId, MessageType.eSigned, true, true, "Already Migrated");
                                        // Only this action is skipped. Later rules and actions
                                        // are still exported.
                                        continue;
                                    }
                                }

                                Interop.GroupwareTypeLibrary.RuleAction action = null;
                                Interop.GroupwareTypeLibrary.Folder6 folderAction = null;
                                try
                                {
                                    action = ruleActions.Item(j);
                                    // Delete maps to Archive, mail and move-to-folder map to
                                    // Folder, read-message maps to Mark_Read, and every other type
                                    // maps to None.
                                    filterType = GetFilterType(action);
                                    _logger.Debug("FilterType: {FilterType}", filterType);


                                    string folderName = null;
                                    // The continue still runs the finally below, so the action is
                                    // released, and no result is recorded for it.
                                    if (filterType == FilterType.None) // Skip none rules
                                        continue;
                                    if (filterType == FilterType.Folder)
                                    {
                                        bool hasUserFolder = false;
                                        bool hasArchiveFolder = false;
                                        bool hasMailRoomFolders = false;
                                        // Only Folder actions read a folder. With ExplodeLabels
                                        // set, just the folder's own name is kept. Otherwise
                                        // GroupWiseFolder.GetFullName builds the name with the
                                        // mailbox name, and the three flags it sets are not used
                                        // here.
                                        folderAction = (Interop.GroupwareTypeLibrary.Folder6)action.Folder;
                                        if (_configuration.ExplodeLabels)
                                        {
                                            folderName = folderAction.Name;
                                        }
                                        else
                                        {
                                            folderName = GroupWiseFolder.GetFullName(_configuration, folderAction, account.MailBox.Name,
                                                                            ref hasUserFolder, ref hasMailRoomFolders, ref hasArchiveFolder);
                                        }
                                        _logger.Debug("Folder name: {FolderName}", folderName);
                                    }

                                    // Only want to process rule objects that match (filter by some specifc properties)
                                    Interop.GroupwareTypeLibrary.RuleConstants ruleConst = Interop.GroupwareTypeLibrary.RuleConstants.egwNewItem;
                                    // Rules that fail this test leave the action with no saved
                                    // filter and no result, neither success nor failure. The test
                                    // is repeated for every action of the same rule.
                                    if (rule.Enabled && rule.Mail && rule.Received && rule.Event == ruleConst)
                                    {
                                        _logger.Debug("Rule will be processed after matching rule.Enabled && rule.Mail && rule.Received && rule.Event == RuleConstants.egwNewItem");
                                        // Filter is the GroupWise text of the rule's conditions. A
                                        // null or empty value gives an empty query, and the action
                                        // is then dropped below.
                                        string tempRule = rule.Filter;
                                        _logger.Debug("Parsing rule : {Filter}", tempRule);
                                        StringBuilder sb1 = new StringBuilder();
                                        if (!string.IsNullOrEmpty(tempRule))
                                        {
                                            // The joiner is not cleared after use. It stays in
                                            // force for later conditions until another AND or OR
                                            // appears, and the first condition gets none because
                                            // it starts as null.
                                            string prevOperator = null;
                                            // Have to qualify the params here so the split return is named variables...
                                            foreach (string subRule in tempRule.Split(new char[] { '(', ')' }, StringSplitOptions.RemoveEmptyEntries))
                                            {
                                                string subRuleTrim = subRule.Trim();
                                                if (subRuleTrim.Equals("AND"))
                                                {
                                                    prevOperator = " AND ";
                                                }
                                                else if (subRuleTrim.Equals("OR"))
                                                {
                                                    prevOperator = " OR ";
                                                }
                                                else
                                                {
                                                    // Convert the QUOTED QUOTES as we want to split this string first then turn back into
                                                    // single quote.  This will allow us to use the split more succinctly
                                                    subRuleTrim = subRuleTrim.Replace("\"\"", "\"");

                                                    // Parse Key, Operator, Value set into set of words
                                                    var ruleWords = StringUtil.SplitQuoted(subRuleTrim, new char[] { ' ' });

                                                    // Now process the rule formatting for Google
                                                    BuildRule(ref sb1, prevOperator, ruleWords);
                                                }
                                            }
                                            // The whole converted filter gets one outer pair of
                                            // parentheses, in addition to any pair BuildRule adds.
                                            if (sb1.Length > 0)
                                            {
                                                sb1.Insert(0, '(');
                                                sb1.Append(')');
                                            }
                                        }
                                        _logger.Debug("Parsed Google rule: {Sb}", sb1);
                                        string rule1 = sb1.ToString();
                                        // When every condition used a key or operator BuildRule
                                        // does not render, the query is empty and the action is
                                        // dropped without a result.
                                        if (rule1.Length > 0)
                                        {
                                            InternalFilter internalFilter = new InternalFilter(_configuration) { Id = itemId, UserId = _userId, Value = rule1 };
                                            // ExtraInfo carries the action. Archive and mark-read
                                            // use fixed markers, folder actions carry the folder
                                            // name, and any other type leaves it unset.
                                            switch (filterType)
                                            {
                                                case FilterType.Archive:
                                                    internalFilter.ExtraInfo = "shouldArchive";
                                                    break;
                                                case FilterType.Mark_Read:
                                                    internalFilter.ExtraInfo = "shouldMarkAsRead";
                                                    break;
                                                case FilterType.Folder:
                                                    internalFilter.ExtraInfo = folderName;
                                                    break;
                                                default:
                                                    break;
                                            }
                                            internalFilter.Save();

                                            // The result description shows at most the first 64
                                            // characters of the query. A 100-character query shows
                                            // its first 64 characters followed by "...".
                                            ItemResult.SaveOtherExportResult( _configuration, statistics, itemId, _userId, $"Account Filter: {( rule1.Length > 64 ? rule1.Substring( 0, 64 ) + "..." : rule1 )}", null, ItemResult.RESULT_SUCCESS );
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _logger.Warn( ex, "Error exporting account filter: " + ex.Message );
                                    ItemResult.SaveOtherExportResult( _configuration, statistics, itemId, _userId, "Account Filter", ex, ItemResult.RESULT_FAILURE );
                                }
                                finally
                                {
                                    // Runs for every action, including skipped and failed ones.
                                    // folderAction is still null for actions that are not of type
                                    // Folder.
                                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.RuleAction>(ref action);
                                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.Folder6>(ref folderAction);
                                }
                            }
                        }
                        finally
                        {
                            // Runs once all of the rule's actions are processed, or when fetching
                            // the rule or its actions throws.
                            ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.RuleActions>(ref ruleActions);
                            ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.Rule>(ref rule);
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.Warn( ex, "Error exporting account filters: {ExMessage}", ex.Message );
                    // This id differs from the per-action ids, so a failure reading the rules
                    // collection is reported once for the whole account.
                    ItemResult.SaveOtherExportResult( _configuration, statistics, $"AccountFilters_{_userId}", _userId, "Account Filter", ex, ItemResult.RESULT_FAILURE );
                }
                finally
                {
                    ComObjectReleaseUtil.Release<Interop.GroupwareTypeLibrary.Rules>(ref rules);
                }
            }
        }

        /// <summary>
        /// Classifies an action by its type constant. FilterType.None tells the caller to skip the
        /// action.
        /// </summary>
        private static FilterType GetFilterType( Interop.GroupwareTypeLibrary.RuleAction action )
        {
            switch( action.Type )
            {
                case Interop.GroupwareTypeLibrary.RuleActionConstants.egwRuleActionDelete:
                    return FilterType.Archive;

                case Interop.GroupwareTypeLibrary.RuleActionConstants.egwRuleActionMail:
                case Interop.GroupwareTypeLibrary.RuleActionConstants.egwRuleActionMoveToFolder:
                    return FilterType.Folder;

                case Interop.GroupwareTypeLibrary.RuleActionConstants.egwRuleActionReadMessage:
                    return FilterType.Mark_Read;
            }

            return FilterType.None;
        }

        /// <summary>
        /// Renders words in groups of four: key, operator, value, and the joiner that comes before
        /// the next group. Each rendered group is appended to sb. Only keys TO, FROM, SUBJECT and
        /// MESSAGE with a contains-style operator render anything, and any other group appends
        /// nothing. A group needs at least three words, or reading past the end of the list throws
        /// and the caller reports the action as failed.
        /// </summary>
        private static bool BuildRule( ref StringBuilder sb, string previousOperator, List<string> ruleWords )
        {
            int itemsInRule = 0;
            // For all the basic operations...keys
            for( int i = 0; i < ruleWords.Count; i += 4 )
            {
                // Now for each operation build a proper section
                StringBuilder sbRule = new StringBuilder();
                string defaultKey = string.Empty;
                bool defaultKeyExpected = false;
                bool notExpression = false;
                bool containExpression = false;

                switch( ruleWords[i] ) // key
                {
                    case "TO":
                    case "FROM":
                    case "SUBJECT":
                        defaultKeyExpected = true;
                        // TO, FROM and SUBJECT become lowercase prefixes such as subject:. MESSAGE
                        // sets no prefix, so its value is rendered bare in parentheses.
                        defaultKey = ruleWords[i].ToLower();
                        break;
                    case "MESSAGE":
                        defaultKeyExpected = true;
                        break;
                }

                // Both <> and DoesNotContain negate. CONTAINS, = and MATCHES are all rendered the
                // same way, so an equality test becomes a contains-style term.
                switch( ruleWords[i + 1] ) // operator
                { 
                    case "<>":
                    case "DoesNotContain":
                        notExpression = true;
                        containExpression = true;
                        break;
                    case "CONTAINS":
                    case "=":
                    case "MATCHES":
                        containExpression = true;
                        break;
                }

                if( defaultKeyExpected && containExpression )
                {
                    // Full Address uses no "key"
                    if( !string.IsNullOrEmpty(defaultKey) )
                    {
                        sbRule.Append( defaultKey );
                        sbRule.Append( ":" );
                    }

                    sbRule.Append("(");
                    // The value is copied as given after the caller's quote handling, with no
                    // escaping.
                    sbRule.Append(ruleWords[i + 2]); // value
                    sbRule.Append(")");


                    // Negation wraps the whole group. For example, FROM <> bob gives
                    // -{from:(bob)}.
                    if( notExpression )
                    {
                        // Negated rule section if not is true
                        sbRule.Insert(0, "-{");
                        sbRule.Append("}");
                    }

                    if( previousOperator != null )
                    {
                        // The joiner goes in front of the group, so a group without one simply
                        // starts its text.
                        sbRule.Insert(0, $" {previousOperator} ");
                    }

                    // The fourth word, when present, becomes the joiner for the next group; at the
                    // end of the list it is cleared. A group that renders nothing leaves the
                    // joiner unchanged for the group after it.
                    if( ( i + 3 < ruleWords.Count ) )
                    {
                        previousOperator = ruleWords[i + 3];
                    }
                    else
                    {
                        previousOperator = null;
                    }
                }

                if( sbRule.Length > 0 )
                {
                    itemsInRule++;
                    sb.Append(sbRule.ToString());
                }
            }

            // Encapsulate sequential rules with parenthesis
            if( itemsInRule > 1 )
            {
                // The whole of sb is wrapped, including text appended by earlier calls for
                // previous conditions, not only this call's groups.
                sb.Insert(0, "(");
                sb.Append(")");
            }

            return itemsInRule > 0;
        }
    }
}
