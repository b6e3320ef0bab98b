using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Base worker options
    /// </summary>
    public class WorkerOptions : CommandLineParser
    {
        /// <summary>
        /// Whether the feature for failure items retry is controlled or not
        /// </summary>
        private bool _featureFailureItemsRetryEnabled;

        /// <summary>
        /// Controls how often the ram metrics are logged
        /// </summary>
        private int _ramMetricsLoggingIntervalSeconds = 300;

        /// <summary>
        /// Controls how often the redis metrics are logged
        /// </summary>
        private int _redisMetricsLoggingIntervalSeconds = 30;


        /// <summary>
        /// The path to the configuration file to load
        /// </summary>
        private string _file;

        /// <summary>
        /// The user name
        /// </summary>
        private string _name;

        /// <summary>
        /// Whether to process the system address book
        /// </summary>
        private bool _processSystemAddressBook;

        /// <summary>
        /// The assembly name for the controller
        /// </summary>

        private string _assemblyName = null;

        /// <summary>
        /// Do we want to skip an id in this migration
        /// </summary>
        private static string _skipId = null;
        /// <summary>
        /// If this is a restarted migration
        /// </summary>
        private static bool _isRestarted = false;

        /// <summary>
        /// Controls whether the failure item retry feature is controlled or not
        /// </summary>
        [Option("Control failure items retry feature")]
        public bool FeatureFailureItemsRetryEnabled
        {
            get { return _featureFailureItemsRetryEnabled; }
            set { _featureFailureItemsRetryEnabled = value; }
        }

        private bool _retryFailedItems;

        /// <summary>
        /// Run the migration in Retry Failed Items mode
        /// </summary>
        [Option("Run in retry failed items mode for this user")]
        public bool RetryFailedItems
        {
            get { return _retryFailedItems; }
            set { _retryFailedItems = value; }
        }

        private bool _featureDummyPlatformEnabled;
        /// <summary>
        /// Should we use the dummy platform migration runner or a real one 
        /// </summary>
        [Option("Control dummy platfrom feature")]
        public bool FeatureDummyPlatformEnabled
        {
            get { return _featureDummyPlatformEnabled; }
            set { _featureDummyPlatformEnabled = value; }
        }

        private bool _featureThrottlingNotificationsEnabled = true;
        /// <summary>
        /// Should the worker enable SayToAPI throttling notifications
        /// </summary>
        [Option("Control throttling notifications feature")]
        public bool FeatureThrottlingNotificationsEnabled
        {
            get { return _featureThrottlingNotificationsEnabled; }
            set { _featureThrottlingNotificationsEnabled = value; }
        }

        /// <summary>
        /// The path to the configuration file to load
        /// </summary>
        [Option("Specify the path to the configuration file to load")]
        public string File
        {
            get { return _file; }
            set { _file = value; }
        }

        /// <summary>
        /// The name of the user to process
        /// </summary>
        [Option("The name of the user to process")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Flag signifying whether to process the system address book
        /// </summary>
        [Option("Whether to process the system address book")]
        public bool ProcessSystemAddressBook
        {
            get { return _processSystemAddressBook; }
            set { _processSystemAddressBook = value; }
        }

        /// <summary>
        /// The name of the assembly that started this worker
        /// </summary>
        [Option("The name of the assembly that started this worker")]
        public string AssemblyName
        {
            get { return _assemblyName; }
            set { _assemblyName = value; }
        }

        /// <summary>
        /// An ID to skip in this migration
        /// </summary>
        [Option("An ID to skip in this migration")]
        public static string SkipId
        {
            // Backed by a static field, so every WorkerOptions in the process shares one value.
            get { return _skipId; }
            set { _skipId = value; }
        }

        /// <summary>
        /// Flag to indicate a restarted migration
        /// </summary>
        [Option("Indicate that the migration has been restarted")]
        public static bool IsRestarted
        {
            // Static like SkipId: setting it on one instance changes it for all.
            get { return _isRestarted; }
            set { _isRestarted = value; }
        }

        private string _logLevel;
        /// <summary>
        /// The log level to use for this worker
        /// </summary>
        [Option("Log Level")]
        public string LogLevel
        {
            get { return _logLevel; }
            set { _logLevel = value; }
        }

        private MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType _parallelMigrationType;

        /// <summary>
        /// Whether the migration should be executed on an entity type, folder base or both
        /// </summary>
        public MelveVia.Grpc.Common.Models.Enums.ParallelMigrationType ParallelMigrationType
        {
            // Carries no Option attribute, unlike the flags above. Until set it holds the enum's
            // zero value.
            get { return _parallelMigrationType; }
            set
            {
                _parallelMigrationType = value;
            }
        }

        public int RamMetricsLoggingIntervalSeconds 
        { 
            // Neither interval has an Option attribute; both keep their field defaults unless set
            // in code.
            get { return _ramMetricsLoggingIntervalSeconds; } 
            set { _ramMetricsLoggingIntervalSeconds = value; } 
        }

        public int RedisMetricsLoggingIntervalSeconds 
        { 
            get { return _redisMetricsLoggingIntervalSeconds; } 
            set { _redisMetricsLoggingIntervalSeconds = value; } 
        }
    }
}
