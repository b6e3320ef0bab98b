/*
 * The scheduling page's message keys are given as get-only properties that return their own
 * identifiers through nameof. Resource.Warning yields "Warning", and
 * Resource.CannotScheduleMoreThan30Days yields "CannotScheduleMoreThan30Days". No member reads a
 * resource or holds state, so every call returns the same literal string. Because the keys are
 * properties, not constants, they cannot serve as attribute arguments or switch case labels.
 */
namespace MelveVia.Web.API.Resources_Messages
{
    /// <summary>
    /// Keys of the scheduling page's messages. The resources that hold their texts are not in the
    /// repository: each member gives its own name (a stand-in, as <see cref="Messages"/>).
    /// </summary>
    public static class Resource
    {
        /// <summary>
        /// The key keeps the identifier exactly, including endings such as String, Err or ErrMes,
        /// so the texts that go with these keys must be filed under those spellings.
        /// </summary>
        public static string AuthValueIsNotValidString => nameof(AuthValueIsNotValidString);

        /// <summary>
        /// CanceledMigrationScheduling and CanceledMigrationSchedulingTitle are two distinct keys,
        /// a message and its title, so both must be looked up.
        /// </summary>
        public static string CanceledMigrationScheduling => nameof(CanceledMigrationScheduling);

        public static string CanceledMigrationSchedulingTitle => nameof(CanceledMigrationSchedulingTitle);

        public static string CannotGetLicenseInformation => nameof(CannotGetLicenseInformation);

        /// <summary>
        /// No date is checked here; the class only names the messages for a time in the past or
        /// beyond the allowed window.
        /// </summary>
        public static string CannotScheduleInPast => nameof(CannotScheduleInPast);

        public static string CannotScheduleMoreThan30Days => nameof(CannotScheduleMoreThan30Days);

        public static string ConfigurationErrorsMessage => nameof(ConfigurationErrorsMessage);

        public static string ConfigurationNotFound => nameof(ConfigurationNotFound);

        public static string CountMessage => nameof(CountMessage);

        public static string DeserializeJsonValueErr => nameof(DeserializeJsonValueErr);

        public static string EncounteredExceptionErrMes => nameof(EncounteredExceptionErrMes);

        public static string EnterAuth2ErrorString => nameof(EnterAuth2ErrorString);

        public static string EnterGatewayIDErrorString => nameof(EnterGatewayIDErrorString);

        public static string ErrorNotHandledString => nameof(ErrorNotHandledString);

        public static string ExportingNotAllowedByPlan => nameof(ExportingNotAllowedByPlan);

        public static string GatewayValueIsNotValidHtmlString => nameof(GatewayValueIsNotValidHtmlString);

        public static string IncompatiblePlatformTarget => nameof(IncompatiblePlatformTarget);

        public static string IncrementalsMessage => nameof(IncrementalsMessage);

        /// <summary>
        /// The V2 in the name is part of the key, so "LicenseV2Message" is what a lookup receives.
        /// </summary>
        public static string LicenseV2Message => nameof(LicenseV2Message);

        public static string MigrationBlockString => nameof(MigrationBlockString);

        public static string MigrationEncounteredError => nameof(MigrationEncounteredError);

        public static string MigrationNotAllowedByPlan => nameof(MigrationNotAllowedByPlan);

        public static string RepeatWarning => nameof(RepeatWarning);

        public static string ResultsMessage => nameof(ResultsMessage);

        public static string ScheduleOnWarning => nameof(ScheduleOnWarning);

        public static string SchedulingInvalidConfiguration => nameof(SchedulingInvalidConfiguration);

        public static string SchedulingOptionsDisabled => nameof(SchedulingOptionsDisabled);

        public static string SchedulingSuccessful => nameof(SchedulingSuccessful);

        public static string SchedulingWarning => nameof(SchedulingWarning);

        public static string VolumeCapDetailsErrorMessage => nameof(VolumeCapDetailsErrorMessage);

        /// <summary>
        /// Warning is a bare general key; RepeatWarning, ScheduleOnWarning and SchedulingWarning
        /// are separate keys with different strings.
        /// </summary>
        public static string Warning => nameof(Warning);
    }
}
