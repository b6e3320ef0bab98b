/*
 * Defines the stored numbers for the kinds of migrated item, plus string constants for the first
 * twelve. Members 0 to 11 carry a UserTypeDescription with display text. Unknown and every member
 * after it up to VivaEngage carry none. The remaining names are aliases that reuse an earlier
 * number. UserTypeStrings holds text only for User to DropboxTeamFolder, so no other member name
 * has a constant there.
 */
using MelveVia.Migrate.Migration.Core.Attributes;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The values are fixed because they are stored. MigrationItemsBatchType repeats 0 to 11 with
    /// the same meaning, so keep the two enums in step.
    /// </summary>
    public enum UserType
    {
        /// <summary>
        /// User is 0, the default, so an unset value reads as User; the many aliases below that
        /// point at User are 0 as well.
        /// </summary>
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
        /// <summary>
        /// The display text differs from the name, so a lookup by text finds "Shared drive" rather
        /// than TeamDrive.
        /// </summary>
        [UserTypeDescription("Shared drive")]
        TeamDrive = 7,
        /// <summary>
        /// UnifiedGroup is shown as "Microsoft 365 group", and the aliases O365Group and
        /// SharePointUnifiedGroup also resolve to 8.
        /// </summary>
        [UserTypeDescription("Microsoft 365 group")]
        UnifiedGroup = 8,
        [UserTypeDescription("Microsoft team")]
        MicrosoftTeam = 9,
        [UserTypeDescription("Google space")]
        GoogleSpace = 10,
        [UserTypeDescription("Dropbox team folder")]
        DropboxTeamFolder = 11,

        // Values that callers name and that had no member of their own.
        Unknown = 12,
        /// <summary>
        /// From 12 on, members carry explicit values and no UserTypeDescription, so a lookup of
        /// that attribute finds nothing for them. MigrationItemsBatchType has no counterparts for
        /// them.
        /// </summary>
        SharedMailbox = 13,
        OneDrive = 14,
        TeamChannel = 15,
        Archive = 16,
        ArchiveMailbox = 17,
        MailboxWithArchive = 18,
        BotUser = 19,
        Box = 20,
        Calendar = 21,
        Channel = 22,
        CloudStorage = 23,
        CublicaVoice = 24,
        Document = 25,
        Drive = 26,
        E_SharedPrivatestore = 27,
        ExchangeUsersOrMailContacts = 28,
        ExternalGroup = 29,
        File = 30,
        FileShare = 31,
        GeneratedUser = 32,
        GoogleDriveUser = 33,
        GroupMailin = 34,
        Info = 35,
        MailFolder = 36,
        MailMoveGroup = 37,
        ManualAdfsGroup = 38,
        MegaUser = 39,
        MicrosoftOneDrive = 40,
        MicrosoftTeamChannel = 41,
        MigrationUser = 42,
        MyDocs = 43,
        MySite = 44,
        OneDriveDestination = 45,
        OneDriveDestinationMultipathExploration = 46,
        OtherDocs = 47,
        PanoptoVideosAudio = 48,
        Personal = 49,
        ProductResourceDb = 50,
        Profile = 51,
        PublicFolderMailUser = 52,
        PublicFolderMailbox = 53,
        ServiceUser = 54,
        SharePoint = 55,
        SharedContact = 56,
        SharedDriveAndGroupMembership = 57,
        SharedFolder = 58,
        SharedResource = 59,
        SiteMailbox = 60,
        Source = 61,
        SpO365Site = 62,
        SpUserMyFiles = 63,
        Spo = 64,
        System = 65,
        TeamChannelSite = 66,
        TeamMember = 67,
        TeamMemberFolder = 68,
        UserAndRoom = 69,
        UserTeams = 70,
        ChannelMailbox = 71,
        Files = 72,
        Conversations = 73,
        TeamUser = 74,
        Office365GroupDynamic = 75,
        /// <summary>
        /// Every number from 0 to 76 is taken, so a new member must use 77 or another unused value.
        /// </summary>
        VivaEngage = 76,

        // Other spellings that callers use for the values above.
        Account = User,
        /// <summary>
        /// An alias is the same number as its target, so DEFAULT, Mail, mailbox and Mailbox all
        /// store and compare as 0.
        /// </summary>
        DEFAULT = User,
        E_User = User,
        General = User,
        GWMUser = User,
        GmailAccount = User,
        GmailMailbox = User,
        GoogleUser = User,
        Individual = User,
        MAIL = User,
        Mail = User,
        Mailbox = User,
        mailbox = User,
        UserMailbox = User,
        Primary = User,
        Regular = User,
        Standard = User,
        StandardAccount = User,
        /// <summary>
        /// Room, meetingroom, CalendarResource and ExchangeWSCalendar all equal Resource (1).
        /// </summary>
        CalendarResource = Resource,
        ExchangeWSCalendar = Resource,
        Room = Resource,
        meetingroom = Resource,
        Distribution = DistributionList,
        GROUP = Group,
        GoogleGroup = Group,
        Google_GroupMailbox = Group,
        ExchangeWSPublicFolder = PublicFolder,
        GooglePublicFolder = PublicFolder,
        Microsoft_PublicFolder = PublicFolder,
        Pf = PublicFolder,
        Public = PublicFolder,
        SourcePublicFolder = PublicFolder,
        Site = TeamSite,
        ModernTeamSite = TeamSite,
        SharedDrive = TeamDrive,
        GoogleSharedDrive = TeamDrive,
        Teamdrive = TeamDrive,
        O365Group = UnifiedGroup,
        SharePointUnifiedGroup = UnifiedGroup,
        Team = MicrosoftTeam,
        Teams = MicrosoftTeam,
        MicrosoftTeams = MicrosoftTeam,
        ChatSpace = GoogleSpace,
        Space = GoogleSpace,
        TeamFolder = DropboxTeamFolder,
        /// <summary>
        /// sharedmailbox differs from SharedMailbox only in case and is 13. OneDriveUser and
        /// TeamsChannel resolve to 14 and 15, which have no description attribute.
        /// </summary>
        sharedmailbox = SharedMailbox,
        OneDriveUser = OneDrive,
        TeamsChannel = TeamChannel,
    }

    /// <summary>
    /// Each constant's text equals its own name, so it matches the UserType member names, as from
    /// Enum.ToString().
    /// </summary>
    public static class UserTypeStrings
    {
        /// <summary>
        /// The constants stop at DropboxTeamFolder (11); names from Unknown onward have no matching
        /// constant.
        /// </summary>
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
