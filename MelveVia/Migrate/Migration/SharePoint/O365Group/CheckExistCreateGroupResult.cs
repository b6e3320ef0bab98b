using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Representation when group has been created or already exists.
    /// </summary>
    public class CheckExistCreateGroupResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether direct migration was completed.
        /// </summary>
        public bool IsDirectMigrationFinalized
        {
            // The result flags are separate and not enforced to agree with each other, so callers
            // read each one on its own.
            get; set;
        }

        /// <summary>
        /// Gets or sets the group.
        /// </summary>
        public InternalO365Group Group { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether group id exists in migration history.
        /// </summary>
        public bool GroupIdExistsInMigrationHistory { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether group exists in destination.
        /// </summary>
        public bool GroupExistsInDestination { get; set; }
    }
}
