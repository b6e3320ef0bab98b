using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using MelveVia.Migrate.Migration.Core.TotalStats;
using NLog;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.VolumeSizeValidator;
using System;

namespace MelveVia.Migrate.Migration.MigrationProcess.Controllers
{
    /// <summary>
    /// Class containing parameters required for thread controllers.
    /// </summary>
    public class ThreadControllerParameters
    {
        private Configuration _configuration;
        private UpdateUserDelegate _callback;
        private IFeaturesConfiguration _featuresConfiguration;
        private IVolumeSizeValidator _volumeSizeValidator;
        private IMigrationReadinessRepository _readinessRepository;
        private bool _autoStart;
        private bool _isDesktop;
        private ITotalStatisticsReader _totalStatisticsReader;
        private ITotalStatisticsSchemaHelper _totalStatisticsSchema;
        private IStatisticsManager _statisticsManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="ThreadControllerParameters"/> class.
        /// </summary>
        /// <param name="configuration">The configuration object to use.</param>
        /// <param name="callback">The callback delegate to use.</param>
        /// <param name="featuresConfiguration">The features configuration if enabled.</param>
        public ThreadControllerParameters(Configuration configuration, UpdateUserDelegate callback, IFeaturesConfiguration featuresConfiguration)
        {
            Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            Callback = callback;
            SetFeaturesConfiguration(featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration)));
        }

        /// <summary>
        /// Gets or sets the configuration object.
        /// </summary>
        public Configuration Configuration
        {
            get { return _configuration; }
            set { _configuration = value; }
        }

        /// <summary>
        /// Gets or sets the callback delegate.
        /// </summary>
        public UpdateUserDelegate Callback
        {
            get { return _callback; }
            set { _callback = value; }
        }

        /// <summary>
        /// Gets the features configuration.
        /// </summary>
        public IFeaturesConfiguration FeaturesConfiguration
        {
            get { return _featuresConfiguration; }
        }

        /// <summary>
        /// Sets the features configuration.
        /// </summary>
        private void SetFeaturesConfiguration(IFeaturesConfiguration featuresConfiguration)
        {
            _featuresConfiguration = featuresConfiguration;
        }

        /// <summary>
        /// Gets or sets the volume size validator.
        /// </summary>
        public IVolumeSizeValidator VolumeSizeValidator
        {
            get { return _volumeSizeValidator; }
            set { _volumeSizeValidator = value; }
        }

        /// <summary>
        /// Gets or sets the migration readiness repository.
        /// </summary>
        public IMigrationReadinessRepository ReadinessRepository
        {
            get { return _readinessRepository; }
            set { _readinessRepository = value; }
        }


        /// <summary>
        /// Gets or sets the auto start for headless service migrator.
        /// </summary>
        public bool AutoStart
        {
            get { return _autoStart; }
            set { _autoStart = value; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether this is a desktop migration instance.
        /// </summary>
        public bool IsDesktop
        {
            get { return _isDesktop; }
            set { _isDesktop = value; }
        }

        /// <summary>
        /// Gets or sets the total statistics reader.
        /// </summary>
        public ITotalStatisticsReader TotalStatisticsReader
        {
            get { return _totalStatisticsReader; }
            set { _totalStatisticsReader = value; }
        }

        /// <summary>
        /// Gets or sets the total statistics schema helper.
        /// </summary>
        public ITotalStatisticsSchemaHelper TotalStatisticsSchema
        {
            get { return _totalStatisticsSchema; }
            set { _totalStatisticsSchema = value; }
        }

        /// <summary>
        /// Gets or sets the statistics manager.
        /// </summary>
        public IStatisticsManager StatisticsManager
        {
            get { return _statisticsManager; }
            set { _statisticsManager = value; }
        }
    }
}
