namespace MelveVia.Migrate.Migration.Core
{
    using System;

    /// <summary>
    /// Defines the <see cref="ConfigurationAttribute" />
    /// </summary>
    public class ConfigurationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether Encrypt
        /// </summary>
        public bool Encrypt { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether SerializeAsJson
        /// </summary>
        public bool SerializeAsJson { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether Sanitize
        /// </summary>
        public bool Sanitize { get; set; }
    }
}
