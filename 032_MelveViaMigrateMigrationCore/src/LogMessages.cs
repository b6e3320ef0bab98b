namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Log and exception texts of the engine.
    /// </summary>
    public static class LogMessages
    {
        public const string CONFIGURATION_IS_NULL_ERROR = "configuration";
        public const string UNEXPECTED_NULL_PARAMETER = "An unexpected null parameter was passed.";
    }
}
