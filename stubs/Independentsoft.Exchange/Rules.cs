// Stand-in for the inbox-rule model of Independentsoft.Exchange (an Exchange Web Services client),
// which no registry serves. Written from the calls this product's code makes.
namespace Independentsoft.Exchange
{
    public class Rule
    {
        public string Id { get; set; }
        public string DisplayName { get; set; }
        public int Priority { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsNotSupported { get; set; }
        public bool IsInError { get; set; }
        public RuleConditions Conditions { get; set; }
        public RuleExceptions Exceptions { get; set; }
        public RuleActions Actions { get; set; }
    }

    /// <summary>The tests of a rule; RuleConditions and RuleExceptions share them.</summary>
    public abstract class RulePredicates
    {
        public IList<string> Categories { get; set; } = new List<string>();
        public IList<string> ContainsBodyStrings { get; set; } = new List<string>();
        public IList<string> ContainsHeaderStrings { get; set; } = new List<string>();
        public IList<string> ContainsRecipientStrings { get; set; } = new List<string>();
        public IList<string> ContainsSenderStrings { get; set; } = new List<string>();
        public IList<string> ContainsSubjectOrBodyStrings { get; set; } = new List<string>();
        public IList<string> ContainsSubjectStrings { get; set; } = new List<string>();
        public IList<string> FromConnectedAccounts { get; set; } = new List<string>();
        public IList<string> ItemClasses { get; set; } = new List<string>();
        public IList<string> MessageClassifications { get; set; } = new List<string>();
        public IList<Mailbox> FromAddresses { get; set; } = new List<Mailbox>();
        public IList<Mailbox> SentToAddresses { get; set; } = new List<Mailbox>();
        public FlaggedForAction FlaggedForAction { get; set; }
        public bool HasAttachments { get; set; }
        public Importance Importance { get; set; }
        public Sensitivity Sensitivity { get; set; }
        public bool IsApprovalRequest { get; set; }
        public bool IsAutomaticForward { get; set; }
        public bool IsAutomaticReply { get; set; }
        public bool IsEncrypted { get; set; }
        public bool IsMeetingRequest { get; set; }
        public bool IsMeetingResponse { get; set; }
        public bool IsNDR { get; set; }
        public bool IsPermissionControlled { get; set; }
        public bool IsReadReceipt { get; set; }
        public bool IsSigned { get; set; }
        public bool IsVoiceMail { get; set; }
        public bool NotSentToMe { get; set; }
        public bool SentCcMe { get; set; }
        public bool SentOnlyToMe { get; set; }
        public bool SentToMe { get; set; }
        public bool SentToOrCcMe { get; set; }
        public RulePredicateDateRange WithinDateRange { get; set; }
        public RulePredicateSizeRange WithinSizeRange { get; set; }
    }

    public class RuleConditions : RulePredicates
    {
    }

    public class RuleExceptions : RulePredicates
    {
    }

    public class RulePredicateDateRange
    {
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class RulePredicateSizeRange
    {
        public int MinimumSize { get; set; }
        public int MaximumSize { get; set; }
    }

    public class RuleActions
    {
        public IList<string> AssignCategories { get; set; } = new List<string>();
        public FolderId CopyToFolder { get; set; }
        public FolderId MoveToFolder { get; set; }
        public bool Delete { get; set; }
        public bool PermanentDelete { get; set; }
        public IList<Mailbox> ForwardAsAttachmentToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> ForwardToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> RedirectToRecipients { get; set; } = new List<Mailbox>();
        public IList<Mailbox> SendSMSAlertToRecipients { get; set; } = new List<Mailbox>();
        public Importance MarkImportance { get; set; }
        public bool MarkAsRead { get; set; }
        public ItemId ServerReplyWithMessage { get; set; }
        public bool StopProcessingRules { get; set; }
    }
}
