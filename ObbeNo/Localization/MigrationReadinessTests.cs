/*
 * Exposes the texts of the migration readiness checks as static string properties. They are
 * grouped by check: destination and source data, external sharing, groups, users, user lists,
 * extra user-list entries, same-user and conflicting settings, and the sharing policy. A suffix
 * names the outcome, such as Success, Warning, Missing, Error, Info or Failed.
 */
namespace ObbeNo.Localization;

/// <summary>
/// Texts of the migration readiness checks. The resources that hold them are not in the
/// repository: each member gives its own name (see README, "Stand-ins").
/// </summary>
public static class MigrationReadinessTests
{
    /// <summary>
    /// The value comes from nameof, so the text equals the identifier: DestinationData_Success
    /// returns "DestinationData_Success". Renaming a property changes the text that every caller
    /// gets.
    /// </summary>
    public static string DestinationData_Success => nameof(DestinationData_Success);

    public static string ExternalSharing_Success => nameof(ExternalSharing_Success);

    public static string ExternalSharing_Warning => nameof(ExternalSharing_Warning);

    public static string GroupCheck_Missing => nameof(GroupCheck_Missing);

    public static string GroupCheck_Success => nameof(GroupCheck_Success);

    public static string GroupCheck_Warning => nameof(GroupCheck_Warning);

    /// <summary>
    /// Conflicting settings report Error and Info outcomes rather than the Success, Warning and
    /// Missing set that the group and user checks use.
    /// </summary>
    public static string SettingConflictedItems_Error => nameof(SettingConflictedItems_Error);

    public static string SettingConflictedItems_Info => nameof(SettingConflictedItems_Info);

    /// <summary>
    /// The sharing policy check has the most outcomes: the API being unavailable, a data error, an
    /// incomplete comparison, a mismatch summary, no policy with its fallback detail, a combined
    /// error and success. It also has a suffix for a coarse comparison.
    /// </summary>
    public static string SharingPolicy_ApiUnavailable => nameof(SharingPolicy_ApiUnavailable);

    public static string SharingPolicy_CoarseComparisonSuffix => nameof(SharingPolicy_CoarseComparisonSuffix);

    public static string SharingPolicy_CombinedError => nameof(SharingPolicy_CombinedError);

    public static string SharingPolicy_ComparisonIncomplete => nameof(SharingPolicy_ComparisonIncomplete);

    public static string SharingPolicy_DataError => nameof(SharingPolicy_DataError);

    public static string SharingPolicy_MismatchSummary => nameof(SharingPolicy_MismatchSummary);

    public static string SharingPolicy_NoPolicy => nameof(SharingPolicy_NoPolicy);

    public static string SharingPolicy_NoPolicyFallbackDetail => nameof(SharingPolicy_NoPolicyFallbackDetail);

    public static string SharingPolicy_Success => nameof(SharingPolicy_Success);

    public static string SourceData_Success => nameof(SourceData_Success);

    /// <summary>
    /// This is the only member named as a progress text rather than as a check outcome.
    /// </summary>
    public static string Text_GettingDestinationData => nameof(Text_GettingDestinationData);

    /// <summary>
    /// The same-user check has Failed, Item and Success texts instead of the Missing and Warning
    /// texts of the other user checks.
    /// </summary>
    public static string UserCheckSameUser_Failed => nameof(UserCheckSameUser_Failed);

    public static string UserCheckSameUser_Item => nameof(UserCheckSameUser_Item);

    public static string UserCheckSameUser_Success => nameof(UserCheckSameUser_Success);

    public static string UserCheck_Missing => nameof(UserCheck_Missing);

    public static string UserCheck_Success => nameof(UserCheck_Success);

    public static string UserCheck_Warning => nameof(UserCheck_Warning);

    public static string UserListCheck_Missing => nameof(UserListCheck_Missing);

    public static string UserListCheck_Success => nameof(UserListCheck_Success);

    public static string UserListCheck_Warning => nameof(UserListCheck_Warning);

    public static string UserListExtraCheck_Missing => nameof(UserListExtraCheck_Missing);

    public static string UserListExtraCheck_Success => nameof(UserListExtraCheck_Success);

    public static string UserListExtraCheck_Warning => nameof(UserListExtraCheck_Warning);
}
