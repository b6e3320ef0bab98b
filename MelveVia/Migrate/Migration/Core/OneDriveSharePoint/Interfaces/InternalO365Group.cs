/*
 * Extends InternalSystemGroup with group settings, an optional TeamModel and a SharePoint document
 * library, plus two lookup flags that start false.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces
{
    public class InternalO365Group : InternalSystemGroup
    {
        public InternalO365Group() { }

        public Guid GroupId { get; set; }

        public string Visibility { get; set; }

        public bool AllowExternalSenders { get; set; }

        public bool AutoSubscribeNewMembers { get; set; }

        public string SharePointUrl { get; set; }

        /// <summary>
        /// Starts true, so every new instance is marked to be created as a team until a caller
        /// clears it.
        /// </summary>
        public bool CreateAsTeam { get; set; } = true;

        public TeamModel Team { get; set; }

        public SharePointDocumentLibrary SharePointDocumentLibrary { get; set; }

        public DateTimeOffset? CreatedDateTime { get; set; }

        /// <summary>
        /// Both flags start false and are only changed by whoever fills this object.
        /// </summary>
        public bool GroupIdExistsInMigrationHistory { get; set; } = false;

        public bool GroupExistsInDestination { get; set; } = false;
    }
}
