namespace MelveVia.Migrate.Domain.Constants
{
    /// <summary>
    /// Patterns the request validators check text against.
    /// </summary>
    public static class CommonPatterns
    {
        /// <summary>
        /// Text with no markup: neither '&lt;' nor '&gt;'.
        /// </summary>
        public const string INPUT_WITHOUT_MARKUP = "^[^<>]*$";
    }
}
