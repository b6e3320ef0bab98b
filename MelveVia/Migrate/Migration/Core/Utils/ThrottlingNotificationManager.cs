/*
 * Reads and writes per-user API throttling status through APIThroughputStatistics, but only when
 * the throttling-notifications feature flag was on at construction. The read paths build a fresh
 * statistics object per call. The update path caches one object for the current user and keeps a
 * per-user timestamp so writes are limited to state changes or five-minute refreshes. SetUserId
 * must run before UpdateThrottlingNotication, because the current user id keys both the timestamp
 * dictionary and the cached statistics object.
 */
using System;
using System.Collections.Generic;

using NLog;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;


namespace MelveVia.Migrate.Migration.Core.Utils
{
    /// <summary>
    /// ThrottlingNotificationManager class. Gets throttling APIs based on status.
    /// </summary>
    public class ThrottlingNotificationManager : IThrottlingNotificationManager
    {
        private static readonly NLog.Logger Logger = NLog.LogManager.GetLogger("ThrottlingNotificationManager");

        /// <summary>
        /// The UserId
        /// </summary>
        private string sUserId;
        /// <summary>
        /// UTC time of the last status write for each user id, compared against the caller's
        /// timestamp to throttle how often the status is rewritten.
        /// </summary>
        private readonly Dictionary<string, DateTime> lastUpdateTimes = new Dictionary<string, DateTime>();
        /// <summary>
        /// Read once from the features configuration, so later configuration changes do not switch
        /// notifications on or off for this instance.
        /// </summary>
        private readonly bool areNotificationsEnabled;
        /// <summary>
        /// Cached statistics object for the current user, replaced by
        /// GetOrCreateAPIThroughputModule whenever the user id changes.
        /// </summary>
        private APIThroughputStatistics apiThroughputStatistics;


        /// <summary>
        /// Initializes a new instance of the <see cref="ThrottlingNotificationManager"/> class.
        /// </summary>
        /// <param name="featuresConfiguration">The features Configuration</param>
        public ThrottlingNotificationManager(IFeaturesConfiguration featuresConfiguration)
        {
            ThrowIf.Argument.IsNull(featuresConfiguration, nameof(featuresConfiguration));
            areNotificationsEnabled = featuresConfiguration.FeatureThrottlingNotificationsEnabled;
        }

        /// <summary>
        /// Sets the user id.
        /// </summary>
        /// <param name="userId">User Id</param>
        public void SetUserId(string userId)
        {
            ThrowIf.Argument.IsEmpty(userId, nameof(userId));
            this.sUserId = userId;
        }

        /// <summary>
        /// Gets the APIs throttling status for users.
        /// </summary>
        /// <param name="configuration">The configuration</param>
        /// <param name="userIdList">The user id list</param>
        /// <returns>List of users along with IsMailLoadingThrottling,IsTaskLoadingThrottling,IsMailItemSaveThrottling,IsTaskItemSaveThrottling,IsMailFolderCreateThrottling APIs Throttling status </returns>
        public IEnumerable<APIThroughputStatisticsEntity> GetAPIThrottlingsStatusForUsers(Configuration configuration, IEnumerable<string> userIdList)
        {
            // When disabled this returns null rather than an empty list, and does so before the
            // argument checks, so null arguments are not rejected in that case.
            if (!areNotificationsEnabled)
            {
                return null;
            }

            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userIdList, nameof(userIdList));

            var throttlingStatusPerUser = new List<APIThroughputStatisticsEntity>();
            // One statistics object is reused for every user; each loaded entry is cloned so the
            // list holds a separate object per user instead of repeated references to the one
            // shared entry.
            var sharedAPIThroughputModule = new APIThroughputStatistics(configuration, true);

            foreach (var userId in userIdList)
            {
                sharedAPIThroughputModule.Load(userId, true);
                throttlingStatusPerUser.Add(
                    (APIThroughputStatisticsEntity)sharedAPIThroughputModule.APIThroughputStatisticsEntry.Clone());
            }

            return throttlingStatusPerUser;
        }

        /// <summary>
        /// Get (TOTAL) number of users currently throttled
        /// </summary>
        /// <param name="configuration">The configuration</param>
        /// <returns></returns>
        public ThrottledUserCounts GetThrottledUserCounts(Configuration configuration)
        {
            if (!areNotificationsEnabled)
            {
                // Disabled notifications yield a default-constructed counts object rather than
                // null.
                return new ThrottledUserCounts();
            }

            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            var sharedAPIThroughputModule = new APIThroughputStatistics(configuration, true);

            return new ThrottledUserCounts
            {
                ImportThrottledCount = sharedAPIThroughputModule.CountUsersInState(APIThroughputState.Throttling, APIThroughputStateType.Import),
                ExportThrottledCount = sharedAPIThroughputModule.CountUsersInState(APIThroughputState.Throttling, APIThroughputStateType.Export)
            };
        }

        /// <summary>
        /// Updates the Throttling notification.
        /// </summary>
        /// <param name="configuration">The configuration</param>
        /// <param name="dateTime">The date time</param>
        /// <param name="throttlingState">The throttling state</param>
        /// <param name="direction">The direction</param>
        /// <param name="statusMessage">The status message</param>
        public void UpdateThrottlingNotication(Configuration configuration, DateTime dateTime, APIThroughputState throttlingState, APIThroughputStateType direction, string statusMessage = "")
        {
            // Every exception, including the argument check below, is caught and logged rather
            // than rethrown, so callers never see a failure from this method.
            try
            {
                if (!areNotificationsEnabled)
                {
                    return;
                }

                ThrowIf.Argument.IsNull(configuration, nameof(configuration));

                // On a user's first call, "now" is stored and used as the last update time, so
                // only a state change (not the age check) triggers the first write.
                var lastThrottleUpdateTime = DateTime.UtcNow;

                var sharedAPIThroughputModule = GetOrCreateAPIThroughputModule(configuration);

                if (!this.lastUpdateTimes.ContainsKey(sUserId))
                {
                    this.lastUpdateTimes.Add(sUserId, DateTime.UtcNow);
                }
                else
                {
                    lastThrottleUpdateTime = this.lastUpdateTimes[sUserId];
                }

                //if dateTime is greater than what we have store in the dictionary, it means that this an old call,
                //we don't need to store that. 
                var timeDiff = lastThrottleUpdateTime.Subtract(dateTime);
                //the status is refreshed at most every 5 minutes unless the state changes.
                if (direction == APIThroughputStateType.Export)
                {
                    // Only Export and Import are handled; any other direction does nothing.
                    EvaluateExportHealth(sharedAPIThroughputModule, configuration, timeDiff, throttlingState, statusMessage);
                }
                else if (direction == APIThroughputStateType.Import)
                {
                    EvaluateImportHealth(sharedAPIThroughputModule, configuration, timeDiff, throttlingState, statusMessage);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex, "Unable to Update throttling notification");
            }
        }

        private void EvaluateImportHealth(APIThroughputStatistics sharedAPIThroughputModule, Configuration configuration, TimeSpan timeDiff, APIThroughputState throttlingState, string statusMessage)
        {
            // 3,000,000,000 ticks is 300 seconds (five minutes). Example: last write 10:00, caller
            // time 09:54, difference six minutes, so the status is rewritten even with an
            // unchanged state.
            if (timeDiff.Ticks > 3000000000L || sharedAPIThroughputModule.ImportState != throttlingState)
            {
                // Resets the user's timestamp before writing, so the next write must again wait
                // five minutes or see a new state.
                this.lastUpdateTimes[sUserId] = DateTime.UtcNow;
                UpdateStatus(sharedAPIThroughputModule, throttlingState, APIThroughputStateType.Import, statusMessage);
            }
        }

        private void EvaluateExportHealth(APIThroughputStatistics sharedAPIThroughputModule, Configuration configuration, TimeSpan timeDiff, APIThroughputState throttlingState, string statusMessage)
        {
            // Same rule as the import check, but compared against the stored export state.
            if (timeDiff.Ticks > 3000000000L || sharedAPIThroughputModule.ExportState != throttlingState)
            {
                this.lastUpdateTimes[sUserId] = DateTime.UtcNow;
                UpdateStatus(sharedAPIThroughputModule, throttlingState, APIThroughputStateType.Export, statusMessage);
            }
        }

        private void UpdateStatus(APIThroughputStatistics sharedAPIThroughputModule, APIThroughputState throttlingState, APIThroughputStateType direction, string statusMessage)
        {
            Logger.Trace("Updating Throttling results");
            // An empty or null message falls back to the standard text for the state.
            if (string.IsNullOrEmpty(statusMessage))
            {
                sharedAPIThroughputModule.UpdateStatus(GetThrottlingText(throttlingState), throttlingState, direction);
            }
            else
            {
                sharedAPIThroughputModule.UpdateStatus(statusMessage, throttlingState, direction);
            }
        }

        private string GetThrottlingText(APIThroughputState throttlingState)
        {
            // Slow, Normal and High map to their enum names, Throttling maps to a UI resource
            // string, and any other value falls through to the loading text.
            switch (throttlingState)
            {
                case APIThroughputState.Slow:
                    return APIThroughputState.Slow.ToString();
                case APIThroughputState.Normal:
                    return APIThroughputState.Normal.ToString();
                case APIThroughputState.High:
                    return APIThroughputState.High.ToString();
                case APIThroughputState.Throttling:
                    return MigrationUI.ThrottlingUnderNotice;
            }
            return MigrationUI.Loading;
        }

        private APIThroughputStatistics GetOrCreateAPIThroughputModule(Configuration config)
        {
            // A missing cached object compares as an empty id and so is always created. The
            // comparison ignores case, so "UserA" and "usera" share one instance.
            if (string.Compare(this.apiThroughputStatistics?.UserId ?? string.Empty, sUserId, StringComparison.InvariantCultureIgnoreCase) != 0)
            {
                this.apiThroughputStatistics = new APIThroughputStatistics(this.sUserId, config, true);
                Logger.Trace("Created APIThroughputStatistics for: {0}", sUserId);
            }
            return this.apiThroughputStatistics;
        }
    }
}
