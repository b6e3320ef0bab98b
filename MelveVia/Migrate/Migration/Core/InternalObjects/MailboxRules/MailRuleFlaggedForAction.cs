/*
 * Flag-for-action values a mailbox rule can match, numbered 0 to 11, with Any first and None last.
 */
namespace MelveVia.Migrate.Migration.Core.InternalObjects.MailboxRules
{
    public enum MailRuleFlaggedForAction
    {
        Any = 0,
        Call = 1,
        DoNotForward = 2,
        FollowUp = 3,
        FYI = 4,
        Forward = 5,
        NoResponseNecessary = 6,
        Read = 7,
        Reply = 8,
        ReplyToAll = 9,
        Review = 10,
        None = 11,
    }
}
