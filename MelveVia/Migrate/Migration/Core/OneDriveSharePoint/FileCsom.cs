using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Plain data holder for a file as the server reports it, with a list item id, a unique id, a
    /// byte length and several forms of its address.
    /// </summary>
    public class FileCsom
    {
        /// <summary>
        /// Gets or sets the Id value.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the LinkingUrl value.
        /// </summary>
        public string LinkingUrl { get; set; }

        /// <summary>
        /// Gets or sets the UniqueId value.
        /// </summary>
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Gets or sets the Length value.
        /// </summary>
        public long Length { get; set; }

        /// <summary>
        /// Gets or sets the Url value.
        /// </summary>
        public string Url { get; set; }

        /// <summary>
        /// Gets or sets the DecodedUrl value.
        /// </summary>
        public string DecodedUrl { get; set; }

        /// <summary>
        /// Gets or sets the ServerRelativeUrl value.
        /// </summary>
        public string ServerRelativeUrl { get; set; }
    }
}
