/*
 * Kinds of migration batch, each tagged with display text except Multiple. Every value is set
 * explicitly, so reordering members does not change stored numbers.
 */
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core.Enums
{
    public enum MigrationItemsBatchType
    {
        [UserTypeDescription("User")]
        User = 0,
        [UserTypeDescription("Resource")]
        Resource = 1,
        [UserTypeDescription("Distribution list")]
        DistributionList = 2,
        [UserTypeDescription("External entity")]
        ExternalEntity = 3,
        [UserTypeDescription("Group")]
        Group = 4,
        [UserTypeDescription("Public folder")]
        PublicFolder = 5,
        [UserTypeDescription("Team site")]
        TeamSite = 6,
        [UserTypeDescription("Shared drive")]
        TeamDrive = 7,
        [UserTypeDescription("Microsoft 365 group")]
        UnifiedGroup = 8,
        [UserTypeDescription("Microsoft team")]
        MicrosoftTeam = 9,
        [UserTypeDescription("Google space")]
        GoogleSpace = 10,
        [UserTypeDescription("Dropbox team folder")]
        DropboxTeamFolder = 11,
        /// <summary>
        /// All and Multiple sit at 100 and 101, apart from the item kinds 0 to 11. Multiple has no
        /// description attribute, so code that reads that attribute must cope with it missing.
        /// </summary>
        [UserTypeDescription("All")]
        All = 100,

        // Values that callers name and that had no member of their own.
        Multiple = 101,
    }
}
