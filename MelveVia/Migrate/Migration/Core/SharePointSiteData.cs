namespace MelveVia.Migrate.Migration.Core
{
    using System;

    /// <summary>
    /// Represents a SharePoint site data object.
    /// </summary>
    public class SharePointSiteData
    {
        /// <summary>
        /// Gets or sets Id.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// Gets or sets Title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets Url.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets Description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets Language setting.
        /// </summary>
        public int Language { get; set; }

        /// <summary>
        /// Gets or sets Themes.
        /// </summary>
        public string Theme { get; set; }
    }
}
