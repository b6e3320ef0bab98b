/*
 * Holds readiness warning flags plus enums that classify readiness issues, severities, item kinds
 * and validation types.
 */
using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Each member owns one bit, so ScanError | Users = 1 | 512 = 513, and (value &amp; Users) != 0
    /// detects it. The long backing type allows up to 64 flags.
    /// </summary>
    [Flags]
    public enum MigrationReadinessWarning : long
    {
        None = 0,
        ScanError = 1 << 0,
        ExternalSharing = 1 << 1,
        MigrateAllDriveItems = 1 << 2,
        MigrateItemsFromListedUsers = 1 << 3,
        MigrateNonOwnedFolderContents = 1 << 4,
        AllowAlternateUser = 1 << 5,
        EnableDeltaDriveMigration = 1 << 6,
        UserList = 1 << 7,
        UserListExtras = 1 << 8,
        Users = 1 << 9,
        Groups = 1 << 10,
        GroupMembers = 1 << 11,
        AddressReplacements = 1 << 12,
        ConflictedSettings = 1 << 13,
        SameAccount = 1 << 14,
        SharingPolicy = 1 << 15
    }
}

namespace MelveVia.Migrate.Common.MigrationReadiness
{
    /// <summary>
    /// Values step by ten rather than one.
    /// </summary>
    public enum ReadinessIssueType
    {
        MissingUserListEntry = 0,

        /// <summary>
        /// Only found when user source is 'UserList'
        /// </summary>
        ExtraUserListEntry = 10,
        NoMatchingUser = 20,
        NoMatchingGroup = 30,
        MissingGroupMember = 40,
        MissingAddressReplacement = 50,
        GroupMembership = 60,
        SameUserMigration = 70,
        SharingPolicyMismatch = 80
    }

    /// <summary>
    /// The numeric order Info &lt; Warning &lt; Error allows severities to be compared directly.
    /// </summary>
    public enum ReadinessSeverity
    {
        Info = 0,
        Warning = 10,
        Error = 20
    }

    public enum ReadinessItemType
    {
        User = 0,
        Group = 10,
        GroupMember = 20,
        Domain = 30,
        Policy = 40
    }

    public enum ValidateType
    {
        DefaultSettings = 0,
        Required = 10
    }
}
