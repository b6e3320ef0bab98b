namespace MelveVia.Migrate.Migration.Core
{
    using System.Collections.Generic;

    /// <summary>
    /// Gets or sets the hosted contents.
    /// </summary>
    public class HostedContent
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the additional data.
        /// </summary>
        /// <value>The additional data.</value>
        public Dictionary<string, object> AdditionalData { get; set; } = new Dictionary<string, object>();

        /// <summary>
        /// Gets or sets the content bytes.
        /// </summary>
        /// <value>The content bytes.</value>
        public byte[] ContentBytes { get; set; } = System.Array.Empty<byte>();

        /// <summary>
        /// Gets or sets the type of the content.
        /// </summary>
        /// <value>The type of the content.</value>
        public string ContentType { get; set; } = string.Empty;

        #endregion
    }
}
