namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A configuration property that is different from its default value.
    /// </summary>
    public sealed class ConfigurationChange
    {
        /// <summary>
        /// Gets or sets the configuration property path, like SMTPSettings.EmailAddress.
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the short UI name.
        /// </summary>
        public string DisplayName { get; set; }

        /// <summary>
        /// Gets or sets the UI category.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the current value display string.
        /// </summary>
        public string CurrentValue { get; set; }

        /// <summary>
        /// Gets or sets the sample default value display string.
        /// </summary>
        public string DefaultValue { get; set; }
    }
}
