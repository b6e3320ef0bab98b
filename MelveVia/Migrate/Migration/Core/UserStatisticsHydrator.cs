using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

using NLog;

using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using MelveVia.Migrate.Common.Extensions;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Loads user statistics data from central.
    /// </summary>
    public partial class UserStatisticsHydrator
    {
        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="UserStatisticsHydrator"/> class.
        /// </summary>
        public UserStatisticsHydrator()
            : this(RetryHelper.GetDefault())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="UserStatisticsHydrator" /> class.
        /// </summary>
        /// <param name="retryExecuter">The retry executer.</param>
        public UserStatisticsHydrator(IRetryExecuter retryExecuter)
        {
            // The default constructor passes RetryHelper.GetDefault(), so a null executer can only
            // come from a caller of this overload.
            ThrowIf.Argument.IsNull(retryExecuter, nameof(retryExecuter));
            this.retryExecuter = retryExecuter;
        }

        #endregion

        #region Private fields

        private readonly IRetryExecuter retryExecuter;

        #endregion

        #region Private Static fields

        /// <summary>
        /// keysToExclude is declared here but not read by any code in this file.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(UserStatisticsHydrator));

        // Keys to exclude on transfer
        private static readonly HashSet<string> keysToExclude = new HashSet<string>
            {
                "MessageStreamSaveFailed",
                "MessageStreamSaveFailedExport",
                "MessageStreamSaveFailedImport",
                "ApplicationInfo.Preprocessing",
                "ApplicationInfo.Exporting",
                "ApplicationInfo.Importing"
            };

        #endregion

        #region Public Methods

        /// <summary>
        /// Hydrates the data source from central.
        /// </summary>
        /// <param name="configuration">The configuration.</param>
        /// <param name="userId">The user identifier.</param>
        public void HydrateFromCentral(Configuration configuration, string userId)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));

            // Each attempt runs the whole internal load again, so that load has to tolerate being
            // repeated after a partial failure.
            retryExecuter.Execute(
                delegate
                {
                    // The configuration and user id are checked once before retrying, so a retry
                    // never fails on those arguments.
                    HydrateFromCentralInternal(configuration, userId);
                },
                "Attempting central data hydration for " + userId,
                false,
                false);
        }

        #endregion
    }
}
