namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Defines the <see cref="ConfigurationError" />
    /// </summary>
    public class ConfigurationError
    {
        /// <summary>
        /// Gets or sets the Message
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// Gets or sets the Section
        /// </summary>
        public ConfigurationErrorSection Section { get; set; }
    }
}
