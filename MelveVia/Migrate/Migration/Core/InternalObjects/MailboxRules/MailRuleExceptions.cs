/*
 * Holds a mailbox rule's exception conditions as a property bag: string lists for text, address,
 * category, class and classification matches, booleans for message kinds and recipient cases,
 * three enum values, and optional date and size ranges. Every property reads and writes its
 * backing field directly, with no validation. ToString folds the lists, flags and enums into one
 * string in a fixed order, with list contents sorted so their insertion order does not matter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    public class MailRuleExceptions
    {
        /// <summary>
        /// Each list field starts as its own empty List, so a new instance shares no list with any
        /// other, and ToString can enumerate every list without a null check as long as no setter
        /// assigns null.
        /// </summary>
        private IList<String> categories = new List<String>();
        private IList<String> containsBodyStrings = new List<String>();
        private IList<String> containsHeaderStrings = new List<String>();
        private IList<String> containsRecipientStrings = new List<String>();
        private IList<String> containsSenderStrings = new List<String>();
        private IList<String> containsSubjectOrBodyStrings = new List<String>();
        private IList<String> containsSubjectStrings = new List<String>();
        /// <summary>
        /// FlaggedForAction, Importance and Sensitivity start at their None members, and ToString
        /// writes those names for an untouched instance.
        /// </summary>
        private MailRuleFlaggedForAction flaggedForAction = MailRuleFlaggedForAction.None;
        private IList<String> fromAddresses = new List<String>();
        private IList<String> fromConnectedAccounts = new List<String>();
        /// <summary>
        /// Boolean conditions have no initializer, so they start false; ToString writes each one as
        /// True or False.
        /// </summary>
        private bool hasAttachments;
        private Importance importance = Core.Importance.None;
        private bool isApprovalRequest;
        private bool isAutomaticForward;
        private bool isAutomaticReply;
        private bool isEncrypted;
        private bool isMeetingRequest;
        private bool isMeetingResponse;
        private bool isNDR;
        private bool isPermissionControlled;
        private bool isReadReceipt;
        private bool isSigned;
        private bool isVoiceMail;
        private IList<String> itemClasses = new List<String>();
        private IList<String> messageClassifications = new List<String>();
        private bool notSentToMe;
        private bool sentCcMe;
        private bool sentOnlyToMe;
        private IList<String> sentToAddresses = new List<String>();
        private bool sentToMe;
        private bool sentToOrCcMe;
        private Sensitivity sensitivity = Core.Sensitivity.None;
        /// <summary>
        /// Unlike the lists, the two range fields have no initializer and start null; ToString
        /// never reads them, so they never change its result.
        /// </summary>
        private MailRuleDateRange withinDateRange;
        private MailRuleSizeRange withinSizeRange;

        /// <summary>
        /// All defaults come from the field initializers above, which run before this empty body.
        /// </summary>
        public MailRuleExceptions()
        {
        }

        /// <summary>
        /// Getters hand out the live list, so a caller adding to it changes this instance directly.
        /// Setters store the given reference as it is, and a null assigned here makes ToString
        /// throw, because OrderBy rejects a null source.
        /// </summary>
        public IList<String> Categories { get { return categories; } set { categories = value; } }
        public IList<string> ContainsBodyStrings { get { return containsBodyStrings; } set { containsBodyStrings = value; } }
        public IList<string> ContainsHeaderStrings { get { return containsHeaderStrings; } set { containsHeaderStrings = value; } }
        public IList<string> ContainsRecipientStrings { get { return containsRecipientStrings; } set { containsRecipientStrings = value; } }
        public IList<string> ContainsSenderStrings { get { return containsSenderStrings; } set { containsSenderStrings = value; } }
        public IList<string> ContainsSubjectOrBodyStrings { get { return containsSubjectOrBodyStrings; } set { containsSubjectOrBodyStrings = value; } }
        public IList<string> ContainsSubjectStrings { get { return containsSubjectStrings; } set { containsSubjectStrings = value; } }
        public MailRuleFlaggedForAction FlaggedForAction { get { return flaggedForAction; } set { flaggedForAction = value; } }
        public IList<string> FromAddresses { get { return fromAddresses; } set { fromAddresses = value; } }
        public IList<string> FromConnectedAccounts { get { return fromConnectedAccounts; } set { fromConnectedAccounts = value; } }
        public bool HasAttachments { get { return hasAttachments; } set { hasAttachments = value; } }
        public Importance Importance { get { return importance; } set { importance = value; } }
        public bool IsApprovalRequest { get { return isApprovalRequest; } set { isApprovalRequest = value; } }
        public bool IsAutomaticForward { get { return isAutomaticForward; } set { isAutomaticForward = value; } }
        public bool IsAutomaticReply { get { return isAutomaticReply; } set { isAutomaticReply = value; } }
        public bool IsEncrypted { get { return isEncrypted; } set { isEncrypted = value; } }
        public bool IsMeetingRequest { get { return isMeetingRequest; } set { isMeetingRequest = value; } }
        public bool IsMeetingResponse { get { return isMeetingResponse; } set { isMeetingResponse = value; } }
        public bool IsNDR { get { return isNDR; } set { isNDR = value; } }
        public bool IsPermissionControlled { get { return isPermissionControlled; } set { isPermissionControlled = value; } }
        public bool IsReadReceipt { get { return isReadReceipt; } set { isReadReceipt = value; } }
        public bool IsSigned { get { return isSigned; } set { isSigned = value; } }
        public bool IsVoiceMail { get { return isVoiceMail; } set { isVoiceMail = value; } }
        public IList<string> ItemClasses { get { return itemClasses; } set { itemClasses = value; } }
        public IList<string> MessageClassifications { get { return messageClassifications; } set { messageClassifications = value; } }
        public bool NotSentToMe { get { return notSentToMe; } set { notSentToMe = value; } }
        public bool SentCcMe { get { return sentCcMe; } set { sentCcMe = value; } }
        public bool SentOnlyToMe { get { return sentOnlyToMe; } set { sentOnlyToMe = value; } }
        public IList<string> SentToAddresses { get { return sentToAddresses; } set { sentToAddresses = value; } }
        public bool SentToMe { get { return sentToMe; } set { sentToMe = value; } }
        public bool SentToOrCcMe { get { return sentToOrCcMe; } set { sentToOrCcMe = value; } }
        public Sensitivity Sensitivity { get { return sensitivity; } set { sensitivity = value; } }
        public MailRuleDateRange WithinDateRange { get { return withinDateRange; } set { withinDateRange = value; } }
        public MailRuleSizeRange WithinSizeRange { get { return withinSizeRange; } set { withinSizeRange = value; } }

        /// <summary>
        /// Builds the string in a fixed order: first the twelve lists, each sorted and joined with
        /// '|', then twenty flag and enum values, each preceded by '|'. Reordering any Append
        /// changes the output for the same data.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();

            // Sorting with OrdinalIgnoreCase removes insertion order for values that differ beyond
            // case: ['b','A'] and ['A','b'] both give 'A|b'. Case is kept in the text, and because
            // OrderBy is stable, ['a','A'] gives 'a|A' while ['A','a'] gives 'A|a'. An empty list
            // adds an empty string.
            sb.Append(String.Join("|", Categories.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ContainsBodyStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ContainsHeaderStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // ContainsRecipientStrings, ContainsSenderStrings, FromAddresses,
            // FromConnectedAccounts and SentToAddresses are part of the key as well.
            sb.Append(String.Join("|", ContainsRecipientStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ContainsSenderStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", FromAddresses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", FromConnectedAccounts.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", SentToAddresses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ContainsSubjectOrBodyStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ContainsSubjectStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", ItemClasses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(String.Join("|", MessageClassifications.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // Enum values are written by their ToString text and booleans as True or False; these
            // three appends together always add exactly twenty '|'-prefixed values.
            sb.Append($"|{FlaggedForAction}|{HasAttachments}|{Importance}|{IsApprovalRequest}|" +
                      $"{IsAutomaticForward}|{IsAutomaticReply}|{IsEncrypted}");
            sb.Append($"|{IsMeetingRequest}|{IsMeetingResponse}|{IsNDR}|{IsPermissionControlled}|" +
                      $"{IsReadReceipt}|{IsSigned}|{IsVoiceMail}");
            sb.Append($"|{NotSentToMe}|{SentCcMe}|{SentOnlyToMe}|{SentToMe}|{SentToOrCcMe}|{Sensitivity}");

            return sb.ToString();
        }
    }
}
