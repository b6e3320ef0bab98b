using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.LicenseV2;
using MelveVia.Migrate.Migration.Core.ParallelMigration;
using MelveVia.Migrate.Migration.Core.TotalStats;
using MelveVia.Migrate.Migration.Google;
using MelveVia.Migrate.Migration.SharePoint.O365Group;
using Newtonsoft.Json;
using NLog;
using MelveVia.Migrate.Common.Configs;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.VolumeSizeValidator;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using TotalStatistics = MelveVia.Migrate.Migration.Core.TotalStatistics;

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers
{
    /// <summary>
    /// A base class for thread controllers that manage migration processes.
    /// </summary>
    public abstract class ThreadControllerBase
    {
        protected Configuration _configuration;
        protected string _configLocation;
        protected string _originalConfigLocation;
        protected bool _autoStart;
        private readonly ITotalStatisticsSchemaHelper _totalStatisticsSchema;
        private readonly IStatisticsManager _statisticsManager;
        private static readonly Logger Logger = LogManager.GetLogger(nameof(ThreadControllerBase));
        private static bool _checkUsersOnly;
        private List<string> _creatingUsers = new List<string>();
        private bool _migrationRequestInProgress;
        private bool _systemAddressBook;
        protected MigrationProcessState _cachedState;
        private StopReason _stopReason;
        private ConcurrentDictionary<string, string> _currentlyProcessingUsers = new ConcurrentDictionary<string, string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadControllerBase"/> class.
        /// </summary>
        protected ThreadControllerBase(Configuration configuration, ITotalStatisticsSchemaHelper totalStatisticsSchema, IStatisticsManager statisticsManager)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _totalStatisticsSchema = totalStatisticsSchema ?? throw new ArgumentNullException(nameof(totalStatisticsSchema));
            _statisticsManager = statisticsManager ?? throw new ArgumentNullException(nameof(statisticsManager));
        }

        /// <summary>
        /// Gets a value indicating whether the controller is alive.
        /// </summary>
        public abstract bool IsAlive { get; }

        /// <summary>
        /// Gets a value indicating whether there are export users.
        /// </summary>
        public abstract bool HasExportUsers { get; }

        /// <summary>
        /// Gets the number of users currently being processed.
        /// </summary>
        public abstract int CurrentlyProcessingUsersCount { get; }

        /// <summary>
        /// Gets the elapsed time.
        /// </summary>
        public abstract TimeSpan ElapsedTime { get; }

        /// <summary>
        /// Stops the migration process.
        /// </summary>
        public abstract void Stop();

        /// <summary>
        /// Stops the specified user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        public abstract void StopUser(string userId);

        /// <summary>
        /// Restarts the specified user.
        /// </summary>
        /// <param name="userId">The user identifier.</param>
        /// <param name="skipId">The skip identifier.</param>
        /// <param name="enableTrace">Whether to enable tracing.</param>
        public abstract void RestartUser(string userId, string skipId = null, bool enableTrace = false);

        /// <summary>
        /// Gets or sets the location of the configuration file.
        /// </summary>
        public string ConfigLocation
        {
            get
            {
                return _configLocation;
            }
            set
            {
                _configLocation = value;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to check only users.
        /// </summary>
        public static bool CheckUsersOnly
        {
            get { return _checkUsersOnly; }
            set { _checkUsersOnly = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether a migration request is in progress.
        /// </summary>
        public bool MigrationRequestInProgress
        {
            get
            {
                return _migrationRequestInProgress;
            }
            set
            {
                _migrationRequestInProgress = value;
            }
        }

        /// <summary>
        /// Sets the original configuration location.
        /// </summary>
        public string OriginalConfigLocation
        {
            set
            {
                _originalConfigLocation = value;
            }
        }

        /// <summary>
        /// Clears and creates the necessary directories and database for the migration process.
        /// </summary>
        /// <param name="configuration">The configuration settings for the migration process.</param>
        /// <param name="clear">Whether to clear the configuration.</param>
        public void ClearAndCreate(Configuration configuration, bool clear)
        {
            if (clear)
            {
                configuration.StorageContext.ClearTempFolder(configuration.ApplicationName);
                DatabaseCreator.ClearDatabase(configuration);
                _statisticsManager.Clear(configuration);
            }
        }

        /// <summary>
        /// Gets the list of users currently being created.
        /// </summary>
        public List<string> CreatingUsers
        {
            get
            {
                return _creatingUsers;
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the system address book.
        /// </summary>
        public bool SystemAddressBook
        {
            get
            {
                return _systemAddressBook;
            }
            set
            {
                _systemAddressBook = value;
            }
        }

        /// <summary>
        /// Gets the cached state of the migration process.
        /// </summary>
        public MigrationProcessState CachedState
        {
            get
            {
                return _cachedState;
            }
        }

        /// <summary>
        /// Gets the reason why the migration process was stopped.
        /// </summary>
        public StopReason StopReason
        {
            get
            {
                return _stopReason;
            }
            protected set
            {
                _stopReason = value;
            }
        }

        /// <summary>
        /// Gets or sets a dictionary of users currently being processed.
        /// </summary>
        public ConcurrentDictionary<string, string> CurrentlyProcessingUsers
        {
            get
            {
                return _currentlyProcessingUsers;
            }
            set
            {
                _currentlyProcessingUsers = value;
            }
        }

        /// <summary>
        /// Processes a license key and sets the configuration's license key.
        /// </summary>
        /// <param name="key">The license key to be processed.</param>
        public virtual void Process(string key)
        {
            _configuration.LicenseKey = key;

            var licenseVerifier = DIProvider.Resolve<IServerLicenseVerifier>();
            licenseVerifier.CheckLicenseStateAndThrow(_configuration, key);
        }

        /// <summary>
        /// Clears the statistics.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="statisticsManager">The statistics manager.</param>
        /// <param name="totalStatisticsSchema">The total statistics schema (required when forceNonLocal is true).</param>
        /// <param name="forceNonLocal">When true, forces non-local storage for the statistics tables.</param>
        public static void ClearStatistics(
            Configuration configuration, 
            IStatisticsManager statisticsManager,
            ITotalStatisticsSchemaHelper totalStatisticsSchema = null,
            bool forceNonLocal = false)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(statisticsManager, nameof(statisticsManager));
            
            if (forceNonLocal)
            {
                ThrowIf.Argument.IsNull(totalStatisticsSchema, nameof(totalStatisticsSchema));
            }

            var tableAccess = DbAccessFactory.Create(configuration, typeof(UserStatistics), sqlite: true, forceNonLocal: forceNonLocal);
            tableAccess.Recreate();
            tableAccess.CheckSchema();

            var multipartAccess = DbAccessFactory.Create(configuration, typeof(MultipleSourceAccountUserStatistics), sqlite: true, forceNonLocal: forceNonLocal);
            multipartAccess.Recreate();
            multipartAccess.CheckSchema();

            if (forceNonLocal)
            {
                totalStatisticsSchema?.Recreate();
                totalStatisticsSchema?.CheckSchema();
            }

            ClearTable(configuration, typeof(TotalStatistics), forceNonLocal);
            ClearTable(configuration, typeof(ItemResultExport), forceNonLocal);
            ClearTable(configuration, typeof(ItemResultImport), forceNonLocal);
            ClearTable(configuration, typeof(ParallelStatistics), forceNonLocal);
            statisticsManager.Clear(configuration);
        }

        /// <summary>
        /// Clears the statistics with this controller's statistics manager and schema helper.
        /// </summary>
        protected void ClearStatistics(Configuration configuration, bool forceNonLocal)
        {
            ClearStatistics(configuration, _statisticsManager, _totalStatisticsSchema, forceNonLocal);
        }

        /// <summary>
        /// Clears the specified table.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="type">The type.</param>
        /// <param name="forceNonLocalStorage">When true, forces non-local storage for the table.</param>
        private static void ClearTable(Configuration configuration, Type type, bool forceNonLocalStorage)
        {
            var tableAccess = DbAccessFactory.Create(configuration, type, sqlite: true, forceNonLocal: forceNonLocalStorage);
            tableAccess.Recreate();
            tableAccess.CheckSchema();
        }
    }
}
