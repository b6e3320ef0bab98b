namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;

    /// <summary>
    /// This class provides Global Settings which are persisted into a database.
    /// </summary>
    [GlobalSetting]
    public class GlobalSettings
    {
        protected IDbAccess _dbAccess;

        protected string _sqlConnectionString;

        /// <summary>
        /// Load and Save always use this id, so the table keeps one row of settings.
        /// </summary>
        public const string ID = "1"; ////Only one field in db. having static id forces only one entry in Db.

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalSettings"/> class.
        /// </summary>
        public GlobalSettings()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="GlobalSettings"/> class.
        /// </summary>
        /// <param name="sqlConnection">
        /// The sql Connection.
        /// </param>
        /// <param name="databaseProvider">
        /// The database Provider.
        /// </param>
        public GlobalSettings(string sqlConnection, DatabaseProvider databaseProvider)
        {
            ThrowIf.Argument.IsEmpty(sqlConnection, "sqlConnection");
            this._sqlConnectionString = sqlConnection;

            // Built only by this constructor; with the parameterless one, Load, Save and
            // CheckSchema do nothing.
            this._dbAccess = DbAccessFactory.BuildDbAccess(databaseProvider, this._sqlConnectionString, string.Empty, this.GetType(), false, false);
        }

        private bool featureDummyPlatformEnabled;
        private bool featureThrottlingNotificationsEnabled;
        private string redisLocation = string.Empty;
        private string encryptionVersion = string.Empty;
        private string installerUrl = string.Empty;
        private string hostedLicenseKey = string.Empty;
        private string inst = string.Empty;
        private string hostedDomain = string.Empty;

        /// <summary>
        /// Loads the settings from a database.
        /// </summary>
        public void Load()
        {
            if (this._dbAccess != null)
            {
                // Fields not found in the database keep their initial values, empty strings or
                // false.
                this._dbAccess.Load(this, ID);
            }
        }

        /// <summary>
        /// Saves the settings to a database.
        /// </summary>
        public void Save()
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.Save(this, true);
            }
        }

        /// <summary>
        /// Gets or sets the redis location.
        /// </summary>
        public string RedisLocation { get => this.redisLocation; set => this.redisLocation = value; }

        /// <summary>
        /// Gets or sets the encryption version of the Client. v1 is 4.x and earlier, v2 is 5.x+.
        /// </summary>
        public string EncryptionVersion { get => this.encryptionVersion; set => this.encryptionVersion = value; }

        /// <summary>
        /// Gets or sets the installer url.
        /// </summary>
        public string InstallerUrl { get => this.installerUrl; set => this.installerUrl = value; }

        /// <summary>
        /// Gets or sets the hosted license key.
        /// </summary>
        public string HostedLicenseKey { get => this.hostedLicenseKey; set => this.hostedLicenseKey = value; }

        /// <summary>
        /// Gets or sets the license inst which is the instance name on license server.
        /// </summary>
        public string Inst { get => this.inst; set => this.inst = value; }

        /// <summary>
        /// Gets or sets the id which is for internal use.
        /// </summary>
        [PrimaryKey(true)]
        public string Id { get => ID; set { } } ////read only id

        /// <summary>
        /// Gets or sets the hosted domain.
        /// </summary>
        public string HostedDomain { get => this.hostedDomain; set => this.hostedDomain = value; }

        /// <summary>
        /// Gets or sets a value indicating whether the dummy platform is enabled. This is used only internally.
        /// </summary>
        public bool FeatureDummyPlatformEnabled { get => this.featureDummyPlatformEnabled; set => this.featureDummyPlatformEnabled = value; }

        public bool FeatureThrottlingNotificationsEnabled { get => featureThrottlingNotificationsEnabled; set => featureThrottlingNotificationsEnabled = value; }

        public void CheckSchema()
        {
            if (this._dbAccess != null)
            {
                this._dbAccess.CheckSchema();
            }
        }
    }
}
