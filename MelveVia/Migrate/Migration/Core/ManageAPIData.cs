/*
 * Holds one user's migration snapshot as a plain mutable record that ManageHelper fills from a
 * configuration and user statistics, then sends as camelCase JSON inside a list.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class ManageAPIData
    {
        private string _userStableId;
        private string _userEmail;
        private string _configurationId;
        private string _configurationName;
        private int _sourcePlatform;
        private long _runDate;
        private int _migrationState;
        /// <summary>
        /// Starts as an empty string rather than null, so an unset status serializes as an empty
        /// string while the other unset strings serialize as null.
        /// </summary>
        private string _status = string.Empty;
        private int _migrationPhase;

        public ManageAPIData()
        {
        }

        public string UserStableId
        {
            get => _userStableId;
            set => _userStableId = value;
        }

        public string UserEmail
        {
            get => _userEmail;
            set => _userEmail = value;
        }

        public string ConfigurationId
        {
            get => _configurationId;
            set => _configurationId = value;
        }

        public string ConfigurationName
        {
            get => _configurationName;
            set => _configurationName = value;
        }

        public int SourcePlatform
        {
            get => _sourcePlatform;
            set => _sourcePlatform = value;
        }

        /// <summary>
        /// GetManageStats stores Unix seconds here, not ticks.
        /// </summary>
        public long RunDate
        {
            get => _runDate;
            set => _runDate = value;
        }

        public int MigrationState
        {
            get => _migrationState;
            set => _migrationState = value;
        }

        /// <summary>
        /// The JSON key follows this property name ("migrationStatus"), not the backing field name.
        /// </summary>
        public string MigrationStatus
        {
            get => _status;
            set => _status = value;
        }

        public int MigrationPhase
        {
            get => _migrationPhase;
            set => _migrationPhase = value;
        }
    }
}
