using System;
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Microsoft channel message Arguments
    /// </summary>
    public class MicrosoftTeamChannelMessageArgs
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the SharePoint Online service.
        /// </summary>
        public ISharePointOnlineService SharePointOnlineService { get; set; }

        /// <summary>
        /// Gets or sets the OneDrive importer.
        /// </summary>
        public IOneDriveImporter OneDriveImporter { get; set; }

        /// <summary>
        /// Gets or sets the group identifier.
        /// </summary>
        public Guid GroupId { get; set; }

        /// <summary>
        /// Gets or sets the channel details.
        /// </summary>
        public Dictionary<string, object> ChannelDetails { get; set; }

        /// <summary>
        /// Gets or sets the chat identifiers.
        /// </summary>
        public List<string> ChatIds { get; set; } = new List<string>();

        /// <summary>
        /// Gets or sets a value indicating whether the channel is private.
        /// </summary>
        public bool IsPrivateChannel { get; set; } = true;

        /// <summary>
        /// Gets or sets the channel URL.
        /// </summary>
        public string ChannelUrl { get; set; } = string.Empty;

        /// <summary>
        /// Gets or sets a value indicating whether this is the last channel to process.
        /// </summary>
        public bool IsLastChannelToProcess { get; set; } = false;

        #endregion
    }
}
