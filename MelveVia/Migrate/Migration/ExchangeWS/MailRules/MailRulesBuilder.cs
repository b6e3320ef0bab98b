/*
 * Translates mailbox rules between the Independentsoft Exchange Rule model and the internal
 * InternalMailRule model, in both directions. CreateInternalMailRule first checks the source
 * rule's address lists, then copies conditions, exceptions and actions through the CreateInternal*
 * helpers; CreateMailRule goes back through the CreateMail* helpers. Addresses pass through
 * GetAddresses, which resolves non-email entries by display name against the user map and then
 * applies domain replacement from the configuration. Folder targets pass through
 * ReplaceInternalFolderId, using the id-to-lowercase-name map built by FoldersToDictionary: ids
 * become names on the way in and names become ids on the way out. The four constructor values are
 * shared by every call.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using Independentsoft.Exchange;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.ExchangeWS.MailRules
{
    /// <summary>
    /// An instance keeps no mutable state; every method reads the configuration, user id, folder
    /// map and user map given to the constructor. With the parameterless constructor all four stay
    /// null, so address lists resolve to nothing and folder targets map to empty strings.
    /// </summary>
    public class MailRulesBuilder : IMailRulesBuilder
    {
        /// <summary>
        /// Initializes an instance of MailRulesBuilder
        /// </summary>
        public MailRulesBuilder() { }

        /// <summary>
        /// Initializes an instance of MailRulesBuilder
        /// </summary>
        /// <param name="configuration"></param>
        /// <param name="userId"></param>
        /// <param name="allMailFolders"></param>
        /// <param name="allUsers"></param>
        public MailRulesBuilder(Configuration configuration, string userId, Dictionary<string, string> allMailFolders, IDictionary<string, UserGroupDetailed> allUsers)
        {
            // Only the configuration is required; a null folder map or user map is accepted, and
            // later lookups then give empty results: no addresses from GetAddresses and empty
            // strings from ReplaceInternalFolderId.
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));

            // The maps are stored by reference, so later changes the caller makes to those
            // dictionaries are seen by this builder.
            this.userId = userId;
            this.allMailFolders = allMailFolders;
            this.allUsers = allUsers;
            this.configuration = configuration;
        }

        /// <summary>
        /// Transforms external mail rule object to internal object 
        /// </summary>
        /// <param name="rule"></param>
        /// <returns>InternalMailRule</returns>
        public InternalMailRule CreateInternalMailRule(Rule rule)
        {
            // Stays null when a mapping step inside the try block throws, so callers get null for
            // a rule that failed to convert and an exception only for a rule that failed the
            // checks below.
            InternalMailRule internalMailRule = null;
            // Don't continue if the rule has unresolved properties
            if (!CheckRuleConditions(rule.Conditions))
            {
                // Thrown outside the try block, so it reaches the caller instead of being logged
                // here. The checks run in order conditions, exceptions, actions, and the first
                // failure decides the message. A part fails when one of its address lists has
                // entries and none of them resolve through GetAddresses; with a null user map
                // every non-empty list fails.
                throw new MelveVia.Migrate.Common.InternalObjectException(string.Format("3.1.1. Rule '{0}' unresolved condition(s)", rule.Id));
            }

            // Same rule as for conditions, applied to the exceptions' FromAddresses and
            // SentToAddresses.
            if (!CheckRuleExceptions(rule.Exceptions))
            {
                throw new MelveVia.Migrate.Common.InternalObjectException(string.Format("3.2.1. Rule '{0}' unresolved exception(s)", rule.Id));
            }

            // Only the four recipient lists of the actions are checked; folder targets are not
            // checked, so a rule whose folder is missing from the map still passes and gets an
            // empty folder string later.
            if (!CheckRuleActions(rule.Actions))
            {
                throw new MelveVia.Migrate.Common.InternalObjectException(string.Format("3.3.1. Rule '{0}' unresolved action(s)", rule.Id));
            }

            try
            {
                jLogger.Trace("3.4. Creating internal mail rule '{0}' DisplayName='{1}' user='{2}'", rule.Id, rule.DisplayName, this.userId);

                // Create a new mail rule instance
                InternalMailRule newMailRule = new InternalMailRule(configuration, this.userId);
                // The source Id is carried over; CreateMailRule does not set an Id when mapping
                // back.
                newMailRule.Id = rule.Id;
                // A null or empty display name becomes "Untitled"; CreateMailRule applies the same
                // fallback in the other direction.
                newMailRule.DisplayName = string.IsNullOrEmpty(rule.DisplayName) ? "Untitled" : rule.DisplayName;
                newMailRule.Priority = rule.Priority;
                newMailRule.IsEnabled = rule.IsEnabled;
                newMailRule.IsNotSupported = rule.IsNotSupported;
                newMailRule.IsInError = rule.IsInError;

                // Create over internal rule condition
                newMailRule.Conditions = CreateInternalMailRuleConditions(rule.Conditions);

                // Mail rule exceptions
                newMailRule.Exceptions = CreateInternalMailRuleExceptions(rule.Exceptions);

                // Create over internal rule actions
                newMailRule.Actions = CreateInternalMailRuleActions(rule.Actions);

                // Extra info about the mail rule
                newMailRule.ExtraInfo = string.Empty;

                // Assigned only after every part mapped without throwing, so a half-built rule is
                // never returned.
                internalMailRule = newMailRule;
            }
            catch (Exception exception)
            {
                // The exception is logged and not rethrown; the method then returns null.
                jLogger.Error(exception, "3.4.1. Error creating internal mail rule");
            }

            return internalMailRule;
        }

        /// <summary>
        /// Creates MailRuleConditions Internal object from Rule conditions
        /// </summary>
        /// <param name="conditions">Independentsoft.Exchange.RuleConditions</param>
        /// <returns>MailRuleConditions return external MailRuleConditions</returns>
        public MailRuleConditions CreateInternalMailRuleConditions(RuleConditions conditions)
        {
            // Built before the null check so a missing conditions block gives a non-null object
            // instead of null.
            MailRuleConditions mailRuleConditions = new MailRuleConditions();

            if (conditions == null) // Nothing to build from
            {
                return mailRuleConditions; // Return empty rule conditions object
            }

            // Each null list from the library becomes an empty list, so on this path the internal
            // string lists are never null; CreateMailRuleConditions enumerates most of them
            // without a null check.
            mailRuleConditions.Categories = conditions.Categories ?? new List<string>();
            mailRuleConditions.ContainsBodyStrings = conditions.ContainsBodyStrings ?? new List<string>();
            mailRuleConditions.ContainsHeaderStrings = conditions.ContainsHeaderStrings ?? new List<string>();
            mailRuleConditions.ContainsRecipientStrings = conditions.ContainsRecipientStrings ?? new List<string>();
            mailRuleConditions.ContainsSenderStrings = conditions.ContainsSenderStrings ?? new List<string>();
            mailRuleConditions.ContainsSubjectOrBodyStrings = conditions.ContainsSubjectOrBodyStrings ?? new List<string>();
            mailRuleConditions.ContainsSubjectStrings = conditions.ContainsSubjectStrings ?? new List<string>();
            // ConvertEnum turns the library value into the internal MailRuleFlaggedForAction type;
            // Importance and Sensitivity below go through the same call.
            mailRuleConditions.FlaggedForAction = conditions.FlaggedForAction.ConvertEnum<global::MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules.MailRuleFlaggedForAction>();

            // Get addresses
            mailRuleConditions.FromAddresses = GetAddresses(conditions.FromAddresses);

            mailRuleConditions.FromConnectedAccounts = conditions.FromConnectedAccounts ?? new List<string>();
            mailRuleConditions.HasAttachments = conditions.HasAttachments;
            mailRuleConditions.Importance = conditions.Importance.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Importance>();
            mailRuleConditions.IsApprovalRequest = conditions.IsApprovalRequest;
            mailRuleConditions.IsAutomaticForward = conditions.IsAutomaticForward;
            mailRuleConditions.IsAutomaticReply = conditions.IsAutomaticReply;
            mailRuleConditions.IsEncrypted = conditions.IsEncrypted;
            mailRuleConditions.IsMeetingRequest = conditions.IsMeetingRequest;
            mailRuleConditions.IsMeetingResponse = conditions.IsMeetingResponse;
            mailRuleConditions.IsNDR = conditions.IsNDR;
            mailRuleConditions.IsPermissionControlled = conditions.IsPermissionControlled;
            mailRuleConditions.IsReadReceipt = conditions.IsReadReceipt;
            mailRuleConditions.IsSigned = conditions.IsSigned;
            mailRuleConditions.IsVoiceMail = conditions.IsVoiceMail;
            mailRuleConditions.ItemClasses = conditions.ItemClasses ?? new List<string>();
            mailRuleConditions.MessageClassifications = conditions.MessageClassifications ?? new List<string>();
            mailRuleConditions.NotSentToMe = conditions.NotSentToMe;
            mailRuleConditions.SentCcMe = conditions.SentCcMe;
            mailRuleConditions.SentOnlyToMe = conditions.SentOnlyToMe;

            // Get addresses
            mailRuleConditions.SentToAddresses = GetAddresses(conditions.SentToAddresses);

            mailRuleConditions.SentToMe = conditions.SentToMe;
            mailRuleConditions.SentToOrCcMe = conditions.SentToOrCcMe;
            mailRuleConditions.Sensitivity = conditions.Sensitivity.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Sensitivity>();

            // A missing range becomes a default MailRuleDateRange instead of null; on the way back
            // CreateMailRuleConditions skips a range whose start or end equals
            // DateTimeUtility.EpochTime.
            mailRuleConditions.WithinDateRange = conditions.WithinDateRange == null ? new MailRuleDateRange() : new MailRuleDateRange(conditions.WithinDateRange.StartDate, conditions.WithinDateRange.EndDate);
            // Likewise for sizes; the reverse mapping skips a size range whose minimum or maximum
            // equals int.MinValue.
            mailRuleConditions.WithinSizeRange = conditions.WithinSizeRange == null ? new MailRuleSizeRange() : new MailRuleSizeRange(conditions.WithinSizeRange.MinimumSize, conditions.WithinSizeRange.MaximumSize);

            return mailRuleConditions;
        }

        /// <summary>
        /// Creates MailRuleExceptions Internal object from Rule exceptions
        /// </summary>
        /// <param name="exceptions">Independentsoft.Exchange.RuleExceptions</param>
        /// <returns>MailRuleExceptions return external MailRuleExceptions</returns>
        public MailRuleExceptions CreateInternalMailRuleExceptions(RuleExceptions exceptions)
        {
            // Mirrors CreateInternalMailRuleConditions field for field; a change to one normally
            // needs the same change in the other.
            MailRuleExceptions mailRuleExceptions = new MailRuleExceptions();

            if (exceptions == null) // Nothing to build from
            {
                return mailRuleExceptions; // Return empty rule exceptions object
            }

            mailRuleExceptions.Categories = exceptions.Categories ?? new List<string>();
            mailRuleExceptions.ContainsBodyStrings = exceptions.ContainsBodyStrings ?? new List<string>();
            mailRuleExceptions.ContainsHeaderStrings = exceptions.ContainsHeaderStrings ?? new List<string>();
            mailRuleExceptions.ContainsRecipientStrings = exceptions.ContainsRecipientStrings ?? new List<string>();
            mailRuleExceptions.ContainsSenderStrings = exceptions.ContainsSenderStrings ?? new List<string>();
            mailRuleExceptions.ContainsSubjectOrBodyStrings = exceptions.ContainsSubjectOrBodyStrings ?? new List<string>();
            mailRuleExceptions.ContainsSubjectStrings = exceptions.ContainsSubjectStrings ?? new List<string>();
            mailRuleExceptions.FlaggedForAction = exceptions.FlaggedForAction.ConvertEnum<global::MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules.MailRuleFlaggedForAction>();

            // Get addresses
            mailRuleExceptions.FromAddresses = GetAddresses(exceptions.FromAddresses);

            mailRuleExceptions.FromConnectedAccounts = exceptions.FromConnectedAccounts ?? new List<string>();
            mailRuleExceptions.HasAttachments = exceptions.HasAttachments;
            mailRuleExceptions.Importance = exceptions.Importance.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Importance>();
            mailRuleExceptions.IsApprovalRequest = exceptions.IsApprovalRequest;
            mailRuleExceptions.IsAutomaticForward = exceptions.IsAutomaticForward;
            mailRuleExceptions.IsAutomaticReply = exceptions.IsAutomaticReply;
            mailRuleExceptions.IsEncrypted = exceptions.IsEncrypted;
            mailRuleExceptions.IsMeetingRequest = exceptions.IsMeetingRequest;
            mailRuleExceptions.IsMeetingResponse = exceptions.IsMeetingResponse;
            mailRuleExceptions.IsNDR = exceptions.IsNDR;
            mailRuleExceptions.IsPermissionControlled = exceptions.IsPermissionControlled;
            mailRuleExceptions.IsReadReceipt = exceptions.IsReadReceipt;
            mailRuleExceptions.IsSigned = exceptions.IsSigned;
            mailRuleExceptions.IsVoiceMail = exceptions.IsVoiceMail;
            mailRuleExceptions.ItemClasses = exceptions.ItemClasses ?? new List<string>();
            mailRuleExceptions.MessageClassifications = exceptions.MessageClassifications ?? new List<string>();
            mailRuleExceptions.NotSentToMe = exceptions.NotSentToMe;
            mailRuleExceptions.SentCcMe = exceptions.SentCcMe;
            mailRuleExceptions.SentOnlyToMe = exceptions.SentOnlyToMe;

            // Get addresses
            mailRuleExceptions.SentToAddresses = GetAddresses(exceptions.SentToAddresses);

            mailRuleExceptions.SentToMe = exceptions.SentToMe;
            mailRuleExceptions.SentToOrCcMe = exceptions.SentToOrCcMe;
            mailRuleExceptions.Sensitivity = exceptions.Sensitivity.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Sensitivity>();

            mailRuleExceptions.WithinDateRange = exceptions.WithinDateRange == null ? new MailRuleDateRange() : new MailRuleDateRange(exceptions.WithinDateRange.StartDate, exceptions.WithinDateRange.EndDate);
            mailRuleExceptions.WithinSizeRange = exceptions.WithinSizeRange == null ? new MailRuleSizeRange() : new MailRuleSizeRange(exceptions.WithinSizeRange.MinimumSize, exceptions.WithinSizeRange.MaximumSize);

            return mailRuleExceptions;
        }

        /// <summary>
        /// Creates MailRuleActions Internal object from Rule actions
        /// </summary>
        /// <param name="actions">Independentsoft.Exchange.RuleActions</param>
        /// <returns>MailRuleActions return external MailRuleActions</returns>
        public MailRuleActions CreateInternalMailRuleActions(RuleActions actions)
        {
            // Returned empty for null actions, in the same way as the conditions and exceptions
            // helpers.
            MailRuleActions mailRuleActions = new MailRuleActions();

            if (actions == null) // Nothing to build from
            {
                return mailRuleActions; // Return empty rule actions object
            }

            // Categories are copied as-is, with no mapping.
            mailRuleActions.AssignCategories = actions.AssignCategories ?? new List<string>();

            // copy to folder
            mailRuleActions.CopyToFolder = actions.CopyToFolder == null ? string.Empty : ReplaceInternalFolderId(actions.CopyToFolder.Id, true);

            mailRuleActions.Delete = actions.Delete;

            // Get addresses
            mailRuleActions.ForwardAsAttachmentToRecipients = GetAddresses(actions.ForwardAsAttachmentToRecipients);

            // Get addresses
            mailRuleActions.ForwardToRecipients = GetAddresses(actions.ForwardToRecipients);

            mailRuleActions.MarkImportance = actions.MarkImportance.ConvertEnum<global::MelveVia.Migrate.Migration.Core.Importance>();
            mailRuleActions.MarkAsRead = actions.MarkAsRead;

            // Move to folder
            mailRuleActions.MoveToFolder = actions.MoveToFolder == null ? string.Empty : ReplaceInternalFolderId(actions.MoveToFolder.Id, true);

            mailRuleActions.PermanentDelete = actions.PermanentDelete;

            // Get addresses
            mailRuleActions.RedirectToRecipients = GetAddresses(actions.RedirectToRecipients);

            // Get addresses
            mailRuleActions.SendSMSAlertToRecipients = GetAddresses(actions.SendSMSAlertToRecipients);

            // Only the reply message's item id is kept, as a string with no remapping;
            // CreateMailRuleActions wraps it back into an ItemId.
            mailRuleActions.ServerReplyWithMessage = actions.ServerReplyWithMessage == null ? string.Empty : actions.ServerReplyWithMessage.Id;
            mailRuleActions.StopProcessingRules = actions.StopProcessingRules;

            return mailRuleActions;
        }

        /// <summary>
        /// Transforms internal mail rule object to external mail object 
        /// </summary>
        /// <param name="internalMailRule">InternalMailRule</param>
        /// <returns>external mail rule object</returns>
        public Rule CreateMailRule(InternalMailRule internalMailRule)
        {
            // Stays null if building the Rule throws; the error is logged and null is returned
            // instead of being passed on.
            Rule mailRule = null;

            try
            {
                // Unlike CreateInternalMailRule no checks run here; a null internalMailRule fails
                // on this line, is caught below and gives null.
                jLogger.Trace("3.5. Creating mail rule '{0}' DisplayName='{1}'", internalMailRule.Id, internalMailRule.DisplayName);

                // Create a new mail rule instance
                mailRule = new Rule
                {
                    DisplayName = string.IsNullOrEmpty(internalMailRule.DisplayName) ? "Untitled" : internalMailRule.DisplayName,
                    Priority = internalMailRule.Priority,
                    IsEnabled = internalMailRule.IsEnabled,
                    IsNotSupported = internalMailRule.IsNotSupported,
                    IsInError = internalMailRule.IsInError,

                    // Create over external rule condition
                    Conditions = CreateMailRuleConditions(internalMailRule.Conditions),

                    // Create over external rule exceptions
                    Exceptions = CreateMailRuleExceptions(internalMailRule.Exceptions),

                    // Create over external rule actions
                    Actions = CreateMailRuleActions(internalMailRule.Actions),
                };
            }
            catch (Exception exception)
            {
                jLogger.Error(exception, "3.5.1. Error creating mail rule");
            }

            return mailRule;
        }

        /// <summary>
        /// Creates RuleConditions Independentsoft object from internal MailRuleConditions
        /// </summary>
        /// <param name="internalConditions">MailRuleConditions</param>
        /// <returns>Independentsoft.Exchange.RuleConditions return external RuleConditions</returns>
        public RuleConditions CreateMailRuleConditions(MailRuleConditions internalConditions)
        {
            // Returned empty for null input; otherwise every internal list is copied item by item
            // into the library's collections.
            RuleConditions ruleConditions = new RuleConditions();

            if (internalConditions == null) // Nothing to build from
            {
                return ruleConditions; // Return empty rule conditions object
            }

            // Categories, the Contains* lists, FromAddresses, ItemClasses, MessageClassifications
            // and SentToAddresses are enumerated without a null check, so they must be non-null;
            // objects built by CreateInternalMailRuleConditions from non-null conditions meet
            // this.
            foreach (string category in internalConditions.Categories)
            {
                ruleConditions.Categories.Add(category);
            }
            foreach (string item in internalConditions.ContainsBodyStrings)
            {
                ruleConditions.ContainsBodyStrings.Add(item);
            }
            foreach (string item in internalConditions.ContainsHeaderStrings)
            {
                ruleConditions.ContainsHeaderStrings.Add(item);
            }
            foreach (string item in internalConditions.ContainsRecipientStrings)
            {
                ruleConditions.ContainsRecipientStrings.Add(item);
            }
            foreach (string item in internalConditions.ContainsSenderStrings)
            {
                ruleConditions.ContainsSenderStrings.Add(item);
            }
            foreach (string item in internalConditions.ContainsSubjectOrBodyStrings)
            {
                ruleConditions.ContainsSubjectOrBodyStrings.Add(item);
            }
            foreach (string item in internalConditions.ContainsSubjectStrings)
            {
                ruleConditions.ContainsSubjectStrings.Add(item);
            }
            ruleConditions.FlaggedForAction = internalConditions.FlaggedForAction.ConvertEnum<global::Independentsoft.Exchange.FlaggedForAction>();
            // Each stored string becomes a Mailbox with only EmailAddress set; no display name is
            // restored and no domain replacement happens in this direction.
            foreach (string address in internalConditions.FromAddresses)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = address
                };
                ruleConditions.FromAddresses.Add(mb);
            }

            // The only list in this method with a null fallback.
            foreach (var item in internalConditions.FromConnectedAccounts ?? new List<string>())
            {
                ruleConditions.FromConnectedAccounts.Add(item);
            }
            ruleConditions.HasAttachments = internalConditions.HasAttachments;
            ruleConditions.Importance = internalConditions.Importance.ConvertEnum<global::Independentsoft.Exchange.Importance>();
            ruleConditions.IsApprovalRequest = internalConditions.IsApprovalRequest;
            ruleConditions.IsAutomaticForward = internalConditions.IsAutomaticForward;
            ruleConditions.IsAutomaticReply = internalConditions.IsAutomaticReply;
            ruleConditions.IsEncrypted = internalConditions.IsEncrypted;
            ruleConditions.IsMeetingRequest = internalConditions.IsMeetingRequest;
            ruleConditions.IsMeetingResponse = internalConditions.IsMeetingResponse;
            ruleConditions.IsNDR = internalConditions.IsNDR;
            ruleConditions.IsPermissionControlled = internalConditions.IsPermissionControlled;
            ruleConditions.IsReadReceipt = internalConditions.IsReadReceipt;
            ruleConditions.IsSigned = internalConditions.IsSigned;
            ruleConditions.IsVoiceMail = internalConditions.IsVoiceMail;
            foreach (string itemClass in internalConditions.ItemClasses)
            {
                ruleConditions.ItemClasses.Add(itemClass);
            }
            foreach (string messageClassification in internalConditions.MessageClassifications)
            {
                ruleConditions.MessageClassifications.Add(messageClassification);
            }
            ruleConditions.NotSentToMe = internalConditions.NotSentToMe;
            ruleConditions.SentCcMe = internalConditions.SentCcMe;
            ruleConditions.SentOnlyToMe = internalConditions.SentOnlyToMe;
            foreach (string address in internalConditions.SentToAddresses)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = address
                };
                ruleConditions.SentToAddresses.Add(mb);
            }

            ruleConditions.SentToMe = internalConditions.SentToMe;
            ruleConditions.SentToOrCcMe = internalConditions.SentToOrCcMe;
            ruleConditions.Sensitivity = internalConditions.Sensitivity.ConvertEnum<global::Independentsoft.Exchange.Sensitivity>();
            // Set only when the range exists and neither bound equals DateTimeUtility.EpochTime,
            // so a range with one bound at EpochTime is dropped entirely instead of half set. For
            // example Start = EpochTime with any other End leaves WithinDateRange unset.
            if (internalConditions.WithinDateRange != null &&
                internalConditions.WithinDateRange.StartDate != DateTimeUtility.EpochTime &&
                internalConditions.WithinDateRange.EndDate != DateTimeUtility.EpochTime)
            {
                ruleConditions.WithinDateRange = new RulePredicateDateRange
                {
                    StartDate = internalConditions.WithinDateRange.StartDate,
                    EndDate = internalConditions.WithinDateRange.EndDate
                };
            }

            // Same rule for sizes with int.MinValue in either bound: Minimum 0 and Maximum 1024
            // are copied, while Minimum int.MinValue and Maximum 1024 leave WithinSizeRange unset.
            if (internalConditions.WithinSizeRange != null &&
                internalConditions.WithinSizeRange.MinimumSize != int.MinValue &&
                internalConditions.WithinSizeRange.MaximumSize != int.MinValue)
            {
                ruleConditions.WithinSizeRange = new RulePredicateSizeRange
                {
                    MinimumSize = internalConditions.WithinSizeRange.MinimumSize,
                    MaximumSize = internalConditions.WithinSizeRange.MaximumSize
                };
            }

            return ruleConditions;
        }

        /// <summary>
        /// Creates RuleExceptions Independentsoft object from internal MailRuleExceptions
        /// </summary>
        /// <param name="internalExceptions">MailRuleExceptions</param>
        /// <returns>RuleExceptions return external RuleExceptions</returns>
        public RuleExceptions CreateMailRuleExceptions(MailRuleExceptions internalExceptions)
        {
            // Mirrors CreateMailRuleConditions for the exception predicates, with the same
            // non-null list requirements and the same EpochTime and int.MinValue skips.
            RuleExceptions ruleExceptions = new RuleExceptions();

            if (internalExceptions == null) // Nothing to build from
            {
                return ruleExceptions; // Return empty rule exceptions object
            }

            // As in the conditions, these lists are enumerated without a null check and must be
            // non-null.
            foreach (string category in internalExceptions.Categories)
            {
                ruleExceptions.Categories.Add(category);
            }
            foreach (string item in internalExceptions.ContainsBodyStrings)
            {
                ruleExceptions.ContainsBodyStrings.Add(item);
            }
            foreach (string item in internalExceptions.ContainsHeaderStrings)
            {
                ruleExceptions.ContainsHeaderStrings.Add(item);
            }
            foreach (string item in internalExceptions.ContainsRecipientStrings)
            {
                ruleExceptions.ContainsRecipientStrings.Add(item);
            }
            foreach (string item in internalExceptions.ContainsSenderStrings)
            {
                ruleExceptions.ContainsSenderStrings.Add(item);
            }
            foreach (string item in internalExceptions.ContainsSubjectOrBodyStrings)
            {
                ruleExceptions.ContainsSubjectOrBodyStrings.Add(item);
            }
            foreach (string item in internalExceptions.ContainsSubjectStrings)
            {
                ruleExceptions.ContainsSubjectStrings.Add(item);
            }
            ruleExceptions.FlaggedForAction = internalExceptions.FlaggedForAction.ConvertEnum<global::Independentsoft.Exchange.FlaggedForAction>();
            foreach (string address in internalExceptions.FromAddresses)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = address
                };
                ruleExceptions.FromAddresses.Add(mb);
            }

            foreach (var item in internalExceptions.FromConnectedAccounts ?? new List<string>())
            {
                ruleExceptions.FromConnectedAccounts.Add(item);
            }
            ruleExceptions.HasAttachments = internalExceptions.HasAttachments;
            ruleExceptions.Importance = internalExceptions.Importance.ConvertEnum<global::Independentsoft.Exchange.Importance>();
            ruleExceptions.IsApprovalRequest = internalExceptions.IsApprovalRequest;
            ruleExceptions.IsAutomaticForward = internalExceptions.IsAutomaticForward;
            ruleExceptions.IsAutomaticReply = internalExceptions.IsAutomaticReply;
            ruleExceptions.IsEncrypted = internalExceptions.IsEncrypted;
            ruleExceptions.IsMeetingRequest = internalExceptions.IsMeetingRequest;
            ruleExceptions.IsMeetingResponse = internalExceptions.IsMeetingResponse;
            ruleExceptions.IsNDR = internalExceptions.IsNDR;
            ruleExceptions.IsPermissionControlled = internalExceptions.IsPermissionControlled;
            ruleExceptions.IsReadReceipt = internalExceptions.IsReadReceipt;
            ruleExceptions.IsSigned = internalExceptions.IsSigned;
            ruleExceptions.IsVoiceMail = internalExceptions.IsVoiceMail;
            foreach (string itemClass in internalExceptions.ItemClasses)
            {
                ruleExceptions.ItemClasses.Add(itemClass);
            }
            foreach (string messageClassification in internalExceptions.MessageClassifications)
            {
                ruleExceptions.MessageClassifications.Add(messageClassification);
            }
            ruleExceptions.NotSentToMe = internalExceptions.NotSentToMe;
            ruleExceptions.SentCcMe = internalExceptions.SentCcMe;
            ruleExceptions.SentOnlyToMe = internalExceptions.SentOnlyToMe;
            foreach (string address in internalExceptions.SentToAddresses)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = address
                };
                ruleExceptions.SentToAddresses.Add(mb);
            }

            ruleExceptions.SentToMe = internalExceptions.SentToMe;
            ruleExceptions.SentToOrCcMe = internalExceptions.SentToOrCcMe;
            ruleExceptions.Sensitivity = internalExceptions.Sensitivity.ConvertEnum<global::Independentsoft.Exchange.Sensitivity>();
            // As for conditions, both date bounds must differ from EpochTime for the range to be
            // written.
            if (internalExceptions.WithinDateRange != null &&
                internalExceptions.WithinDateRange.StartDate != DateTimeUtility.EpochTime &&
                internalExceptions.WithinDateRange.EndDate != DateTimeUtility.EpochTime)
            {
                ruleExceptions.WithinDateRange = new RulePredicateDateRange
                {
                    StartDate = internalExceptions.WithinDateRange.StartDate,
                    EndDate = internalExceptions.WithinDateRange.EndDate
                };
            }

            if (internalExceptions.WithinSizeRange != null &&
                internalExceptions.WithinSizeRange.MinimumSize != int.MinValue &&
                internalExceptions.WithinSizeRange.MaximumSize != int.MinValue)
            {
                ruleExceptions.WithinSizeRange = new RulePredicateSizeRange
                {
                    MinimumSize = internalExceptions.WithinSizeRange.MinimumSize,
                    MaximumSize = internalExceptions.WithinSizeRange.MaximumSize
                };
            }

            return ruleExceptions;
        }

        /// <summary>
        /// Creates RuleActions Independentsoft object from internal MailRuleActions
        /// </summary>
        /// <param name="internalActions">MailRuleActions</param>
        /// <returns>Independentsoft.Exchange.RuleActions return external RuleActions</returns>
        public RuleActions CreateMailRuleActions(MailRuleActions internalActions)
        {
            // AssignCategories and the four recipient lists are enumerated without a null check
            // and must be non-null.
            RuleActions ruleActions = new RuleActions();

            if (internalActions == null) // Nothing to build from
            {
                return ruleActions; // Return empty rule actions object
            }

            foreach (string category in internalActions.AssignCategories)
            {
                ruleActions.AssignCategories.Add(category);
            }

            // copy to folder
            if (!string.IsNullOrEmpty(internalActions.CopyToFolder))
            {
                // With reverse=false the stored folder name is compared case-insensitively with
                // the map's values and the first matching key is returned; for example "Projects"
                // finds id-1 when the map holds id-1 → projects. If two folders share a name,
                // whichever comes first in the map's enumeration wins.
                string copyFolderId = ReplaceInternalFolderId(internalActions.CopyToFolder, false);
                // No match, or a null map, gives an empty string; then no CopyToFolder is set and
                // the copy action is left out of the rule.
                if (!string.IsNullOrEmpty(copyFolderId))
                {
                    ruleActions.CopyToFolder = new FolderId(copyFolderId);
                }
            }

            ruleActions.Delete = internalActions.Delete;
            foreach (var item in internalActions.ForwardAsAttachmentToRecipients)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = item
                };
                ruleActions.ForwardAsAttachmentToRecipients.Add(mb);
            }

            foreach (var item in internalActions.ForwardToRecipients)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = item
                };
                ruleActions.ForwardToRecipients.Add(mb);
            }
            // Converted back to the library Importance type with the same ConvertEnum call used on
            // the way in.
            ruleActions.MarkImportance = internalActions.MarkImportance.ConvertEnum<global::Independentsoft.Exchange.Importance>();
            ruleActions.MarkAsRead = internalActions.MarkAsRead;

            // Move to folder
            if (!string.IsNullOrEmpty(internalActions.MoveToFolder))
            {
                // Same name-to-id lookup as the copy target; an unmatched name leaves MoveToFolder
                // unset.
                string moveFolderId = ReplaceInternalFolderId(internalActions.MoveToFolder, false);
                if (!string.IsNullOrEmpty(moveFolderId))
                {
                    ruleActions.MoveToFolder = new FolderId(moveFolderId);
                }
            }

            ruleActions.PermanentDelete = internalActions.PermanentDelete;
            foreach (var item in internalActions.RedirectToRecipients)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = item
                };
                ruleActions.RedirectToRecipients.Add(mb);
            }

            foreach (var item in internalActions.SendSMSAlertToRecipients)
            {
                Mailbox mb = new Mailbox
                {
                    EmailAddress = item
                };
                ruleActions.SendSMSAlertToRecipients.Add(mb);
            }

            // An empty string, as produced for a missing reply message, leaves
            // ServerReplyWithMessage unset.
            if (!string.IsNullOrEmpty(internalActions.ServerReplyWithMessage))
            {
                ruleActions.ServerReplyWithMessage = new Independentsoft.Exchange.ItemId(internalActions.ServerReplyWithMessage);
            }

            ruleActions.StopProcessingRules = internalActions.StopProcessingRules;

            return ruleActions;
        }


        /// <summary>
        /// For certain cofigurations we need this to prepare the mail rules
        /// </summary>
        /// <param name="mailFolders"></param>
        /// <returns></returns>
        public static Dictionary<string, string> FoldersToDictionary(List<ExchangeFolder> mailFolders)
        {
            // Returned empty for a null or empty list, and with an empty map every later folder
            // lookup misses.
            Dictionary<string, string> folders = new Dictionary<string, string>();

            if (mailFolders == null || !mailFolders.Any())
            {
                return folders;
            }

            foreach (ExchangeFolder folder in mailFolders)
            {
                // Folders without a FolderId, or with an empty Id, are skipped.
                if (folder.FolderId != null)
                {
                    string name = folder.Name;
                    if (string.IsNullOrEmpty(name))
                    {
                        // A folder without a name falls back to the string form of its FolderType,
                        // which is lower-cased below like any other name.
                        name = folder.FolderType.ToString();
                    }
                    if (!string.IsNullOrEmpty(folder.FolderId.Id))
                    {
                        // Values are lower-cased, keys kept as-is. Dictionary.Add throws
                        // ArgumentException on a repeated folder id and nothing here catches it,
                        // so ids must be unique. For example Id "id-1" named "Projects" is stored
                        // as id-1 → projects.
                        folders.Add(folder.FolderId.Id, name.ToLower());
                    }
                }
            }

            return folders;
        }

        /// <summary>
        /// Replaces the email address of the user/group with a new email address based on domain settings.
        /// If domain settings indicate the address does not need to be replaced, then it is not replaced.
        /// </summary>
        /// <param name="items">A list of addresses for user/group</param>
        /// <returns>A list of addresses that have been replaced based on the domain settings</returns>
        private List<string> GetAddresses(IList<Mailbox> items)
        {
            // Always a new list, never null, so callers can read Count directly.
            List<string> addresses = new List<string>();

            // A null user map returns an empty list even for well-formed addresses that need no
            // lookup, so the Check* methods reject any rule with a non-empty address list.
            if (items == null || allUsers == null || !items.Any())
            {
                return addresses;
            }

            foreach (Mailbox mailbox in items)
            {
                // The try covers one mailbox at a time, so a failing entry is logged and skipped
                // while the rest are still processed.
                try
                {
                    string address = mailbox.EmailAddress;
                    string name = mailbox.Name;

                    // properly formatted email address
                    if (!StringUtil.IsValidEmail(address))
                    {
                        // The address failed the email check, so the mailbox Name is matched
                        // case-insensitively with each user's DisplayName and the first hit's
                        // Email is used instead; for example Name "sales team" matches DisplayName
                        // "Sales Team". With no match the entry is dropped.
                        jLogger.Trace("3.6. Mailbox isn't an email... {0} {1}", address, name);

                        // Name is reserved for group or user
                        var user = allUsers.Values.FirstOrDefault(x => string.Equals(mailbox.Name, x.DisplayName, StringComparison.InvariantCultureIgnoreCase));
                        if (user == null)
                        {
                            jLogger.Warn("3.6.1. Failed to find user for email address '{0}'", address);

                            continue;
                        }

                        // use instead
                        address = user.Email;
                    }
                    // Replacement works on a copy passed by ref, so the original address is still
                    // there for the trace line; the replaced value is the one added to the result.
                    string newAddress = address;
                    DomainReplacer.ReplaceDomainAddreses(ref newAddress, DomainReplacementType.Email, configuration, null);
                    jLogger.Trace("3.6.2. Replaced addresses, originally {0}, replacement {1}", address, newAddress);
                    addresses.Add(newAddress);
                }
                catch (Exception exception)
                {
                    jLogger.Error(exception, "3.6.3. Error when replacing addresses");
                }
            }

            return addresses;
        }

        /// <summary>
        /// Replaces the folder ids of the rules with new folder ids
        /// </summary>
        /// <param name="folder">The folder id or name for the target folder</param>
        /// <param name="reverse">Flip the process, replace internal ids</param>
        /// <returns>A new folder id based on domain settings</returns>
        private string ReplaceInternalFolderId(string folder, bool reverse)
        {
            // Starts empty, so a miss, a null map, an empty input and a caught exception all
            // return an empty string.
            string targetEmailAddress = string.Empty;

            if (allMailFolders == null || string.IsNullOrEmpty(folder))
            {
                return string.Empty;
            }

            try
            {
                // reverse=true: folder is a map key (an id) and its stored name is returned; the
                // key must match exactly under the dictionary's comparer, and a miss is logged as
                // a warning.
                if (reverse)
                {
                    if (allMailFolders.ContainsKey(folder))
                    {
                        targetEmailAddress = allMailFolders[folder];
                    }
                    else
                    {
                        jLogger.Warn("3.7. Missing mapping for mail folder id '{0}'", folder);
                    }
                }
                else
                {
                    // reverse=false: folder is a name, compared case-insensitively with each value
                    // in a linear scan; the first matching key wins and a miss is not logged.
                    foreach (var item in allMailFolders)
                    {
                        if (String.Equals(item.Value, folder, StringComparison.InvariantCultureIgnoreCase))
                        {
                            targetEmailAddress = item.Key;
                            break;
                        }
                    }

                }
            }
            catch (Exception exception)
            {
                jLogger.Error(exception, "3.7. Missing mapping for mail folder id '{0}'", folder);
            }

            return targetEmailAddress;
        }

        /// <summary>
        /// Checks the actions for rules, if a replacement is unresolved, don't migrate
        /// </summary>
        /// <param name="internalActions"></param>
        /// <returns></returns>
        private bool CheckRuleActions(RuleActions internalActions)
        {
            // This object only holds the resolved lists long enough to count them and is never
            // returned.
            MailRuleActions test = new MailRuleActions();

            // A null or empty list passes; a non-empty list fails only when none of its entries
            // resolve. For example two forward recipients of which one resolves still pass, and
            // the converted rule then keeps only that one.
            if (internalActions?.ForwardAsAttachmentToRecipients != null && internalActions.ForwardAsAttachmentToRecipients.Count > 0)
            {
                test.ForwardAsAttachmentToRecipients = GetAddresses(internalActions.ForwardAsAttachmentToRecipients);
                if (test.ForwardAsAttachmentToRecipients.Count == 0)
                {
                    return false;
                }
            }

            // GetAddresses runs again for each list when the rule is converted, so its trace and
            // warning lines appear twice per address.
            if (internalActions?.ForwardToRecipients != null && internalActions.ForwardToRecipients.Count > 0)
            {
                test.ForwardToRecipients = GetAddresses(internalActions.ForwardToRecipients);
                if (test.ForwardToRecipients.Count == 0)
                {
                    return false;
                }
            }

            if (internalActions?.RedirectToRecipients != null && internalActions.RedirectToRecipients.Count > 0)
            {
                test.RedirectToRecipients = GetAddresses(internalActions.RedirectToRecipients);
                if (test.RedirectToRecipients.Count == 0)
                {
                    return false;
                }
            }

            if (internalActions?.SendSMSAlertToRecipients != null && internalActions.SendSMSAlertToRecipients.Count > 0)
            {
                test.SendSMSAlertToRecipients = GetAddresses(internalActions.SendSMSAlertToRecipients);
                if (test.SendSMSAlertToRecipients.Count == 0)
                {
                    return false;
                }
            }

            // Also returns true for null actions, because every check above uses a
            // null-conditional test.
            return true;
        }

        /// <summary>
        /// Checks the exceptions of a rule, if a replacement is unresolved, don't migrate
        /// </summary>
        /// <param name="internalExceptions"></param>
        /// <returns></returns>
        private bool CheckRuleExceptions(RuleExceptions internalExceptions)
        {
            // Only FromAddresses and SentToAddresses, the two address lists of the exceptions, are
            // checked.
            MailRuleExceptions test = new MailRuleExceptions();

            if (internalExceptions?.FromAddresses != null && internalExceptions.FromAddresses.Count > 0)
            {
                test.FromAddresses = GetAddresses(internalExceptions.FromAddresses);
                if (test.FromAddresses.Count == 0)
                {
                    return false;
                }
            }

            if (internalExceptions?.SentToAddresses != null && internalExceptions.SentToAddresses.Count > 0)
            {
                test.SentToAddresses = GetAddresses(internalExceptions.SentToAddresses);
                if (test.SentToAddresses.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks the conditions of a rule, if a replacement is unresolved, don't migrate
        /// </summary>
        /// <param name="internalConditions"></param>
        /// <returns></returns>
        private bool CheckRuleConditions(RuleConditions internalConditions)
        {
            // Only FromAddresses and SentToAddresses are checked; the string lists in the
            // conditions need no resolution.
            MailRuleConditions test = new MailRuleConditions();

            if (internalConditions?.FromAddresses != null && internalConditions.FromAddresses.Count > 0)
            {
                test.FromAddresses = GetAddresses(internalConditions.FromAddresses);
                if (test.FromAddresses.Count == 0)
                {
                    return false;
                }
            }

            if (internalConditions?.SentToAddresses != null && internalConditions.SentToAddresses.Count > 0)
            {
                test.SentToAddresses = GetAddresses(internalConditions.SentToAddresses);
                if (test.SentToAddresses.Count == 0)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Nlog instance for MailRulesBuilder
        /// </summary>
        private static readonly NLog.Logger jLogger = NLog.LogManager.GetLogger("MelveVia.Migrate.Migration.ExchangeWS.MailRules.MailRulesBuilder");

        /// <summary>
        /// Set only by the four-argument constructor; the parameterless constructor leaves all four
        /// null.
        /// </summary>
        private readonly Configuration configuration = null;
        private readonly string userId = null;
        private readonly Dictionary<string, string> allMailFolders = null;
        private readonly IDictionary<string, UserGroupDetailed> allUsers = null;
    }
}
