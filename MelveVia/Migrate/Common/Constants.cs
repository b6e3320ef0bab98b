using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Shared names and formats: storage metadata keys, date formats of the statistics texts, iCal
    /// names, and the addresses of the management and portal services. Callers that imported it as
    /// a namespace import it with "using static".
    /// </summary>
    public static partial class Constants
    {
        /// <summary>
        /// Line break joining multi-line log texts.
        /// </summary>
        public static readonly string NewLineConstant = Environment.NewLine;

        /// <summary>
        /// Joins a source id and an item id into one key (hashed before it names an object).
        /// </summary>
        public const string ORGANIZATION_ARCHIVE_SEPARATOR = "|";

        /// <summary>
        /// Metadata keys that the cloud storage services write beside the stored objects and read
        /// back (the compressor marks compressed content; the services keep the hash and the
        /// encryption flag).
        /// </summary>
        public const string COMPRESSED_OBJECT_KEY = "compressed";

        /// <summary>
        /// The compressor's key, as the storage services read it.
        /// </summary>
        public const string CompressedContentKey = COMPRESSED_OBJECT_KEY;

        public const string HashMetadataKey = "hash";
        public const string EncryptedContentKey = "encrypted";

        /// <summary>
        /// The prefix S3 gives user-defined metadata.
        /// </summary>
        public const string AmazonMetadataPrefix = "x-amz-meta-";

        /// <summary>
        /// The store that token caches are kept in.
        /// </summary>
        public const string CacheDatabase = "CacheDatabase";

        /// <summary>
        /// The marker (a replacement character read as Latin-1) that the Purview conversion removes.
        /// </summary>
        public const string PURVIEW_STRING = "ï¿½";

        /// <summary>
        /// iCal alarm actions and attendee roles (RFC 5545).
        /// </summary>
        public const string EMAIL = "EMAIL";
        public const string AUDIO = "AUDIO";
        public const string REQ_PARTICIPANT = "REQ-PARTICIPANT";
        public const string OPT_PARTICIPANT = "OPT-PARTICIPANT";

        /// <summary>
        /// The management service's request parts: the body's content type and the header that
        /// carries the licence key. Its address comes from MELVEVIA_MANAGE_URL (default: this
        /// machine).
        /// </summary>
        public const string MANAGE_BODY = "application/json";
        public const string MANAGE_AUTHORIZATION = "Authorization";
        public static readonly string MANAGE_URL = Urls.FromEnvironment("MELVEVIA_MANAGE_URL", "manage");

        public static class DateFormat
        {
            /// <summary>
            /// The form of the export start and end times kept in the statistics.
            /// </summary>
            public const string DATETIME_NO_FRACTIONAL_DIGITS = "yyyy-MM-dd HH:mm:ss";

            public const string DATETIME_AND_TIMEZONE_FORMAT = "yyyy-MM-dd HH:mm:ss zzz";
        }

        public static class Urls
        {
            /// <summary>
            /// The address in the named environment variable, or the path on this machine.
            /// </summary>
            internal static string FromEnvironment(string variable, string path)
            {
                string url = Environment.GetEnvironmentVariable(variable);
                return string.IsNullOrWhiteSpace(url) ? "http://localhost/" + path : url;
            }

            /// <summary>
            /// The portal that the statistics are posted to; its address comes from
            /// MELVEVIA_PORTAL_URL (default: this machine).
            /// </summary>
            public static class Portal
            {
                private static readonly string Root = FromEnvironment("MELVEVIA_PORTAL_URL", "portal").TrimEnd('/');

                public static readonly string USER_TOTAL_STATISTICS_URL = Root + "/user-total-statistics";
                public static readonly string PLATFORM_API_STATS = Root + "/platform-api-stats";
            }
        }
    }
}
