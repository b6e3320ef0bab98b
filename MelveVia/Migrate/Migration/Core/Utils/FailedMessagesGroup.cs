namespace MelveVia.Migrate.Migration.Core.Utils
{
    /// <summary>
    /// The key under which a failed message carries the errors of its retries in its exception's
    /// Data: the key RetryExecuterBase attaches the collected RetryErrorsData under.
    /// </summary>
    public static class FailedMessagesGroup
    {
        public const string GroupDataKey = "RetryErrorsData";
    }
}
