using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    /// <summary>
    /// Plain data holder for a folder, linked to its parent through ParentFolderUniqueId.
    /// DecodedUrl is typed as object here, unlike the string in FileCsom.
    /// </summary>
    public class FolderCsom
    {
        /// <summary>
        /// Gets or sets the UniqueId value.
        /// </summary>
        public Guid UniqueId { get; set; }

        /// <summary>
        /// Gets or sets the ParentFolderUniqueId value.
        /// </summary>
        public Guid ParentFolderUniqueId { get; set; }

        /// <summary>
        /// Gets or sets the Id value.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets the DecodedUrl value.
        /// </summary>
        public object DecodedUrl { get; set; }

        /// <summary>
        /// Gets or sets the ServerRelativeUrl value.
        /// </summary>
        public string ServerRelativeUrl { get; set; }
    }
}
