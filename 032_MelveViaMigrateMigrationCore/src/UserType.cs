using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The values are fixed because they are stored. MigrationItemsBatchType repeats 0 to 11 with
    /// the same meaning, so keep the two enums in step.
    /// </summary>
    public enum UserType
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
    }

    /// <summary>
    /// Each constant's text equals its own name, so it matches the UserType member names, as from
    /// Enum.ToString().
    /// </summary>
    public static class UserTypeStrings
    {
        public const string User = nameof(User);
        public const string Resource = nameof(Resource);
        public const string DistributionList = nameof(DistributionList);
        public const string ExternalEntity = nameof(ExternalEntity);
        public const string Group = nameof(Group);
        public const string PublicFolder = nameof(PublicFolder);
        public const string TeamSite = nameof(TeamSite);
        public const string TeamDrive = nameof(TeamDrive);
        public const string UnifiedGroup = nameof(UnifiedGroup);
        public const string MicrosoftTeam = nameof(MicrosoftTeam);
        public const string GoogleSpace = nameof(GoogleSpace);
        public const string DropboxTeamFolder = nameof(DropboxTeamFolder);
    }
}
