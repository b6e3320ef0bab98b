namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Logger name and log texts of the stored Teams objects.
    /// </summary>
    internal static class Resources
    {
        public const string loggingLoggerName = "Migration.Core.InternalObjects";
        public const string fileManagerInternalMessagesNotSet = "Keeping message {0} for the private chat rehydration";
        public const string exceptionLogEntry = "Saving the private chat rehydration messages failed";
    }
}
