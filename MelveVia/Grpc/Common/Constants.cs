namespace MelveVia.Grpc.Common
{
    public static class Constants
    {
        /// <summary>
        /// The full name of the mirgration service configuration file.
        /// </summary>
        public const string MIGRATION_SERVICE_CONFIGURATION_FILE_EXE = "ObbeNo.MigrationService.exe";

        // Global/shared constants for all MelveVia applications (migration service, service controler, etc.)
        public const string ENVIRONMENT_SCAN_STATE_CHANGED = "environmentscanstatechanged";
        /// <summary>
        /// Event names are matched as exact lowercase strings, so publishers and subscribers must
        /// use these constants unchanged.
        /// </summary>
        public const string ARCHIVE_PROJECT_DELETED = "archiveprojectdeleted";
        /// <summary>
        /// The identifier is spelled COMPLETD, but the value is spelled completed; renaming it
        /// would break every reference to it.
        /// </summary>
        public const string EXPORT_REDIS_MIGRATION_HISTORY_COMPLETD = "exportredismigrationhistorycompleted";
        public const string GENERATE_REPORT_COMPLETED = "generatereportcompleted";
        public const string NEW_NOTIFICATION = "newnotification";
        public const string OVERALL_STATE_CHANGED = "overallstatechanged";
        public const string POLLING_MIGRATION_READINESS_SCAN = "pollingmigrationreadinessscan";
        public const string MIGRATION_READINESS_COMPLETED = "migrationreadinesscompleted";
        public const string SECONDARY_MIGRATION_SERVICES_UPDATED = "secondarymigrationservicesupdated";
        public const string STOP_POWERSHELL_FUNCTION = "stoppowershellfunction";
        public const string LARGE_FILE_UPLOAD_COMPLETED = "largefileuploadcompleted";
        /// <summary>
        /// Identifies the JWT refresh token
        /// </summary>
        public const string AUTHENTICATION_TYPE_TOKEN = "Token";

        /// <summary>
        /// Claim name for customer id. Should always match with the one used in MelveVia.Service
        /// </summary>
        public const string CUSTOMER_ID_CLAIM_NAME = "CustomerId";

        /// <summary>
        /// Claim name for user id. Should always match with the one used in MelveVia.Service
        /// </summary>
        public const string USER_ID_CLAIM_NAME = "UserId";

        /// <summary>
        /// The token issuer
        /// </summary>
        public const string ISSUER = "MelveViaMigrateApi";

        /// <summary>
        /// The default token audience
        /// </summary>
        public const string AUDIENCE = "MelveVia Migrate";

        /// <summary>
        /// The token's secret key.
        /// </summary>
        public const string COMMAND_KEY = "<COMMAND_KEY>";

        /// <summary>
        /// The expiration time for token in seconds.
        /// </summary>
        public const int EXPIRE_IN_SECONDS = 36000;

        /// <summary>
        /// Default username which is going to be added to the token we are sending with requests.
        /// </summary>
        public const string DEFAULT_CLAIM_USERNAME = "gRPC_WebClient";

        /// <summary>
        /// The default user role
        /// </summary>
        public const string DEFAULT_CLAIM_USERROLE = "gRPCUserRole";

        /// <summary>
        /// Client call timeout - 60 seconds
        /// </summary>
        public const int CLIENT_CALL_TIMEOUT_SECONDS = 60;

        /// <summary>
        /// Migration Service, constants
        /// </summary>
        public const string MIGRATION_SERVICE_NAME = "ZenroVoService";

        /// <summary>
        /// Service Controler
        /// </summary>
        public const string SERVICE_CONTROLLER_NAME = "MelveViaServiceController";
    }
}
