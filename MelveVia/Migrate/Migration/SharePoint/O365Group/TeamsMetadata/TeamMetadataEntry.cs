namespace MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata
{
    /// <summary>
    /// One row of the team metadata list on the destination site. TeamMetadataManager maps list
    /// columns to and from these properties.
    /// </summary>
    public class TeamMetadataEntry
    {
        private int listItemId;
        private string teamMetadataSourceId;
        private string teamMetadataDestinationId;
        private TeamMetadataItemType teamMetadataItemType;
        private string teamMetadataAdditionalData;

        /// <summary>
        /// List item id
        /// </summary>
        public int ListItemId
        {
            // Zero means the row has not been read from the list. UpdateMetadata sends the id only
            // when it is greater than zero, so it can match existing rows.
            get { return listItemId; }
            set { listItemId = value; }
        }

        /// <summary>
        /// Teams Item Source Id
        ///  Ex: (Teams201) Source ID for Team
        ///      (Teams301) Source ID for Channel
        /// </summary>
        public string TeamMetadataSourceId
        {
            get { return teamMetadataSourceId; }
            set { teamMetadataSourceId = value; }
        }

        /// <summary>
        /// This is the primary metadata field which maps the global teams team-ID to
        /// the Legacy Teams ID used by SharePoint folders.
        ///
        /// Teams201: This is the Microsoft team ID
        /// Teams301: This is the Microsoft channel ID
        /// Teams302: This is the SharePoint folder’s ID associated with a private channel
        /// </summary>
        public string TeamMetadataDestinationId
        {
            get { return teamMetadataDestinationId; }
            set { teamMetadataDestinationId = value; }
        }

        /// <summary>
        /// Enum representing one of the Teams201, Teams301, or Teams302 metadata item types
        /// </summary>
        public TeamMetadataItemType TeamMetadataItemType
        {
            get { return teamMetadataItemType; }
            set { teamMetadataItemType = value; }
        }

        /// <summary>
        /// Json string of additional data/metadata based on the Teams Item Source Id
        /// </summary>
        public string TeamMetadataAdditionalData
        {
            // Free-form JSON, for example a serialized DirectMigrationTeamAdditionalData. It is
            // stored as is, without validation.
            get { return teamMetadataAdditionalData; }
            set { teamMetadataAdditionalData = value; }
        }
    }
}
