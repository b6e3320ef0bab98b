namespace MelveVia.Web.API.Helpers
{
    /// <summary>
    /// The helpers' constants. The helpers name <c>Constants.ConfigurationDefaultStatus</c>, a
    /// value, so within MelveVia.Web.API.Helpers the name is this class rather than the
    /// MelveVia.Web.API.Constants namespace.
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// The status a new batch starts in, as batch creation sets it.
        /// </summary>
        public const string ConfigurationDefaultStatus = "Ready";

        public static class ErrorMessage
        {
            public const string ItemNotFound = "The item was not found.";

            /// <summary>
            /// A log template: the source and the destination platform.
            /// </summary>
            public const string MigrationFromToIsNotAvaivableYet = "An environment scan from {SourcePlatform} to {DestinationPlatform} is not available yet.";

            public const string NotFoundInTheDB = "was not found in the database.";

            public const string NotSupportedPlatform = "The platform is not supported.";

            public const string ProjectHasNoLicense = "The project has no licence.";

            public const string RequestNotAllowed = "The request is not allowed.";

            public const string RequestWasNotValid = "The request was not valid.";

            public const string ValueIsNull = "A value is null.";
        }

        public static class MigrationReportFilesDefaults
        {
            /// <summary>
            /// The pattern of the environment scan's item reports (the engine's CSV reports).
            /// </summary>
            public const string ItemsReportExtension = "*.csv";
        }

        public static class MimeTypeNames
        {
            public const string TextPlain = "text/plain";
        }
    }
}
