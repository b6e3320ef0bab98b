/*
 * Message keys are exposed as static get-only properties whose getters return nameof of the
 * property, so Messages.SomethingWentWrong yields "SomethingWentWrong". Keys in the nested Migrate
 * class are not prefixed: Messages.Migrate.IdRequired returns "IdRequired", with no "Migrate" in
 * it. A Migrate key could therefore equal a same-named key elsewhere. No member holds state, so
 * every read returns the same literal.
 */
namespace MelveVia.Web.API
{
    /// <summary>
    /// Keys of the controllers' messages. The resources that hold their texts are not in the
    /// repository: each member gives its own name.
    /// </summary>
    public static class Messages
    {
        /// <summary>
        /// These are properties, not const fields, so unlike the notification builders' constants
        /// they cannot be used as attribute arguments or switch case labels.
        /// </summary>
        public static string ApplicationControllerNullMessage => nameof(ApplicationControllerNullMessage);

        public static string ArchiveControllerNullMessage => nameof(ArchiveControllerNullMessage);

        public static string BatchConfigSettingsControllerNull => nameof(BatchConfigSettingsControllerNull);

        /// <summary>
        /// The ApiException keys are distinct strings, so each failure case maps to its own text.
        /// </summary>
        public static string ApiExceptionDuplicateConnectionName => nameof(ApiExceptionDuplicateConnectionName);

        public static string ApiExceptionGetConnectionFailed => nameof(ApiExceptionGetConnectionFailed);

        public static string ApiExceptionPlatformSettingsMismatch => nameof(ApiExceptionPlatformSettingsMismatch);

        /// <summary>
        /// The Audit keys come in Action and Error pairs, one pair for create and one for update,
        /// four distinct keys in all.
        /// </summary>
        public static string AuditConnectionCreateAction => nameof(AuditConnectionCreateAction);

        public static string AuditConnectionCreateError => nameof(AuditConnectionCreateError);

        public static string AuditConnectionUpdateAction => nameof(AuditConnectionUpdateAction);

        public static string AuditConnectionUpdateError => nameof(AuditConnectionUpdateError);

        public static string FailedToFetchRemoteConnections => nameof(FailedToFetchRemoteConnections);

        public static string PleaseProvideValidConfigId => nameof(PleaseProvideValidConfigId);

        public static string RemotePrimaryServerIsUnavailable => nameof(RemotePrimaryServerIsUnavailable);

        public static string SomethingWentWrong => nameof(SomethingWentWrong);

        /// <summary>
        /// Keys of the migration requests' validation messages.
        /// </summary>
        public static class Migrate
        {
            /// <summary>
            /// The nested class adds nothing to the key: this returns "ArchiveIdRequired", the same
            /// value a top-level property of that name would give.
            /// </summary>
            public static string ArchiveIdRequired => nameof(ArchiveIdRequired);

            public static string IdRequired => nameof(IdRequired);

            public static string MigrationItemStatusInvalid => nameof(MigrationItemStatusInvalid);

            public static string MigrationJobSlaveIdRequired => nameof(MigrationJobSlaveIdRequired);

            public static string MigrationTypeInvalid => nameof(MigrationTypeInvalid);

            public static string PageNumberInvalid => nameof(PageNumberInvalid);

            public static string PageSizeInvalid => nameof(PageSizeInvalid);

            /// <summary>
            /// UserIdRequired and IdRequired are separate keys, so a validator must pick the one
            /// whose text fits the missing field.
            /// </summary>
            public static string UserIdRequired => nameof(UserIdRequired);
        }
    }
}
