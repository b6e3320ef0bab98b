/*
 * Stores the conditions of a mailbox rule as plain mutable state and turns them into one
 * comparison string. Callers set conditions through the properties, which read and write the
 * backing fields directly with no checks, then call ToString to get a key. ToString reads every
 * property in a fixed sequence: seven string lists first, then the enum and flag values, then the
 * sender and recipient lists and the two ranges. Each list is sorted before it is joined, so the
 * order of entries within a list does not change the key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection.Emit;
using System.Security.Principal;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    /// <summary>
    /// Holds the conditions of one mailbox rule. Every list starts empty and every flag starts
    /// false or None, so an unset condition is "not used" rather than null.
    /// </summary>
    public class MailRuleConditions
    {
        #region Fields
        /// <summary>
        /// The list setters accept any value, including null; ToString would then throw, so assign
        /// empty lists instead of null.
        /// </summary>
        private IList<string> categories = new List<string>();
        private IList<string> containsBodyStrings = new List<string>();
        private IList<string> containsHeaderStrings = new List<string>();
        private IList<string> containsRecipientStrings = new List<string>();
        private IList<string> containsSenderStrings = new List<string>();
        private IList<string> containsSubjectOrBodyStrings = new List<string>();
        private IList<string> containsSubjectStrings = new List<string>();
        /// <summary>
        /// None is the unset value, but ToString still writes the enum name, so an unset
        /// FlaggedForAction adds "None" to the key.
        /// </summary>
        private MailRuleFlaggedForAction flaggedForAction = MailRuleFlaggedForAction.None;
        private IList<string> fromAddresses = new List<string>();
        private IList<string> fromConnectedAccounts = new List<string>();
        /// <summary>
        /// A false value turns a condition off. ToString writes "False" for it, so every key
        /// carries all seventeen flags whether or not they are set.
        /// </summary>
        private bool hasAttachments = false;
        /// <summary>
        /// Importance and Sensitivity both default to None and are written into the key by name,
        /// just as FlaggedForAction is.
        /// </summary>
        private Importance importance = Importance.None;
        private bool isApprovalRequest = false;
        private bool isAutomaticForward = false;
        private bool isAutomaticReply = false;
        private bool isEncrypted = false;
        private bool isMeetingRequest = false;
        private bool isMeetingResponse = false;
        private bool isNDR = false;
        private bool isPermissionControlled = false;
        private bool isReadReceipt = false;
        private bool isSigned = false;
        private bool isVoiceMail = false;
        /// <summary>
        /// ItemClasses and MessageClassifications are appended with the first group of lists, ahead
        /// of the flags, even though they are declared among the bool fields.
        /// </summary>
        private IList<string> itemClasses = new List<string>();
        private IList<string> messageClassifications = new List<string>();
        private bool notSentToMe = false;
        private bool sentCcMe = false;
        private bool sentOnlyToMe = false;
        private IList<string> sentToAddresses = new List<string>();
        private bool sentToMe = false;
        private bool sentToOrCcMe = false;
        private Sensitivity sensitivity = Sensitivity.None;
        /// <summary>
        /// These two ranges have no default and stay null until assigned.
        /// </summary>
        private MailRuleDateRange withinDateRange;
        private MailRuleSizeRange withinSizeRange;
        #endregion

        #region Properties
        /// <summary>
        /// The getter returns the stored list itself, so a caller who adds to it changes this
        /// object and the key ToString builds from it.
        /// </summary>
        public IList<string> Categories
        {
            get { return categories; }
            // The setter keeps the caller's reference, so later edits to that list show up here.
            // The same holds for every list property below.
            set { categories = value; }
        }

        public IList<string> ContainsBodyStrings
        {
            get { return containsBodyStrings; }
            set { containsBodyStrings = value; }
        }

        public IList<string> ContainsHeaderStrings
        {
            get { return containsHeaderStrings; }
            set { containsHeaderStrings = value; }
        }

        public IList<string> ContainsRecipientStrings
        {
            get { return containsRecipientStrings; }
            set { containsRecipientStrings = value; }
        }

        public IList<string> ContainsSenderStrings
        {
            get { return containsSenderStrings; }
            set { containsSenderStrings = value; }
        }

        public IList<string> ContainsSubjectOrBodyStrings
        {
            get { return containsSubjectOrBodyStrings; }
            set { containsSubjectOrBodyStrings = value; }
        }

        public IList<string> ContainsSubjectStrings
        {
            get { return containsSubjectStrings; }
            set { containsSubjectStrings = value; }
        }

        public MailRuleFlaggedForAction FlaggedForAction
        {
            get { return flaggedForAction; }
            set { flaggedForAction = value; }
        }

        public IList<string> FromAddresses
        {
            get { return fromAddresses; }
            set { fromAddresses = value; }
        }

        public IList<string> FromConnectedAccounts
        {
            get { return fromConnectedAccounts; }
            set { fromConnectedAccounts = value; }
        }

        public bool HasAttachments
        {
            get { return hasAttachments; }
            set { hasAttachments = value; }
        }

        public Importance Importance
        {
            get { return importance; }
            set { importance = value; }
        }

        public bool IsApprovalRequest
        {
            get { return isApprovalRequest; }
            set { isApprovalRequest = value; }
        }

        public bool IsAutomaticForward
        {
            get { return isAutomaticForward; }
            set { isAutomaticForward = value; }
        }

        public bool IsAutomaticReply
        {
            get { return isAutomaticReply; }
            set { isAutomaticReply = value; }
        }

        public bool IsEncrypted
        {
            get { return isEncrypted; }
            set { isEncrypted = value; }
        }

        public bool IsMeetingRequest
        {
            get { return isMeetingRequest; }
            set { isMeetingRequest = value; }
        }

        public bool IsMeetingResponse
        {
            get { return isMeetingResponse; }
            set { isMeetingResponse = value; }
        }

        public bool IsNDR
        {
            get { return isNDR; }
            set { isNDR = value; }
        }

        public bool IsPermissionControlled
        {
            get { return isPermissionControlled; }
            set { isPermissionControlled = value; }
        }

        public bool IsReadReceipt
        {
            get { return isReadReceipt; }
            set { isReadReceipt = value; }
        }

        public bool IsSigned
        {
            get { return isSigned; }
            set { isSigned = value; }
        }

        public bool IsVoiceMail
        {
            get { return isVoiceMail; }
            set { isVoiceMail = value; }
        }

        public IList<string> ItemClasses
        {
            get { return itemClasses; }
            set { itemClasses = value; }
        }
        
        public IList<string> MessageClassifications
        {
            get { return messageClassifications; }
            set { messageClassifications = value; }
        }

        public bool NotSentToMe
        {
            get { return notSentToMe; }
            set { notSentToMe = value; }
        }

        public bool SentCcMe
        {
            get { return sentCcMe; }
            set { sentCcMe = value; }
        }

        public bool SentOnlyToMe
        {
            get { return sentOnlyToMe; }
            set { sentOnlyToMe = value; }
        }

        public IList<string> SentToAddresses
        {
            get { return sentToAddresses; }
            set { sentToAddresses = value; }
        }

        public bool SentToMe
        {
            get { return sentToMe; }
            set { sentToMe = value; }
        }

        public bool SentToOrCcMe
        {
            get { return sentToOrCcMe; }
            set { sentToOrCcMe = value; }
        }

        public Sensitivity Sensitivity
        {
            get { return sensitivity; }
            set { sensitivity = value; }
        }

        /// <summary>
        /// Unlike the lists, null is a normal state for this range and means no date condition. No
        /// member of this class requires the range to be set.
        /// </summary>
        public MailRuleDateRange WithinDateRange
        {
            get { return withinDateRange; }
            set { withinDateRange = value; }
        }

        public MailRuleSizeRange WithinSizeRange
        {
            get { return withinSizeRange; }
            set { withinSizeRange = value; }
        }
        #endregion

        /// <summary>
        /// Builds a key for comparing the conditions of two rules; equal keys are meant to mean
        /// equal conditions.
        /// </summary>
        public override string ToString()
        {
            // A single builder collects every part in the order of the Append calls that follow.
            // That order alone decides the layout of the key.
            StringBuilder sb = new StringBuilder();
            // Entries are joined with no separator, so ["ab","c"] and ["a","bc"] both give "abc";
            // the key can match for lists that differ.
            sb.Append(string.Join(string.Empty, this.Categories.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // There is no marker between one list and the next either. ContainsBodyStrings ["x"]
            // with an empty ContainsHeaderStrings gives the same text as an empty
            // ContainsBodyStrings with ContainsHeaderStrings ["x"].
            sb.Append(string.Join(string.Empty, this.ContainsBodyStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // Sorting ignores case, but the text is appended as given. OrderBy is stable for ties,
            // so ["a","A"] and ["A","a"] keep their input order and yield "aA" and "Aa". The key
            // therefore still depends on case, and on the order of entries that differ only by
            // case.
            sb.Append(string.Join(string.Empty, this.ContainsHeaderStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.ContainsSubjectOrBodyStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.ContainsSubjectStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.ItemClasses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.MessageClassifications.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // Flags print as "True"/"False" and enums by name, in a fixed order. Changing this
            // order or adding a field changes every key, so keys built before and after the change
            // will not match.
            sb.Append($"{this.FlaggedForAction}{this.HasAttachments}{this.Importance}{this.IsApprovalRequest}{this.IsAutomaticForward}{this.IsAutomaticReply}{this.IsEncrypted}");
            sb.Append($"{this.IsMeetingRequest}{this.IsMeetingResponse}{this.IsNDR}{this.IsPermissionControlled}{this.IsReadReceipt}{this.IsSigned}{this.IsVoiceMail}");
            // Sensitivity closes the value group. The recipient and sender list text that follows
            // joins directly onto its enum name with nothing in between.
            sb.Append($"{this.NotSentToMe}{this.SentCcMe}{this.SentOnlyToMe}{this.SentToMe}{this.SentToOrCcMe}{this.Sensitivity}");
            // ContainsRecipientStrings, ContainsSenderStrings, FromAddresses,
            // FromConnectedAccounts, SentToAddresses, WithinDateRange and WithinSizeRange are
            // appended last, the ranges by their bounds.
            sb.Append(string.Join(string.Empty, this.ContainsRecipientStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.ContainsSenderStrings.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // FromAddresses is sorted and joined like the other lists. An address list that is
            // null, despite the field's default, makes this line throw.
            sb.Append(string.Join(string.Empty, this.FromAddresses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.FromConnectedAccounts.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            sb.Append(string.Join(string.Empty, this.SentToAddresses.OrderBy(c => c, StringComparer.OrdinalIgnoreCase)));
            // The null-conditional access lets a missing range add empty text instead of throwing,
            // which the list lines above cannot do. A null range and a range whose bounds print as
            // empty therefore give the same key.
            sb.Append($"{this.WithinDateRange?.StartDate}{this.WithinDateRange?.EndDate}{this.WithinSizeRange?.MinimumSize}{this.WithinSizeRange?.MaximumSize}");
            // A default object gives a key made only of "None" names and "False" flags, with no
            // list or range text. The key has no fixed length or layout for a reader to parse
            // back.
            return sb.ToString();
        }
    }
}
