/*
 * Records a throttling state and direction at a given time, and reads the throttling status for
 * listed users and the throttled-user counts.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core;

public interface IThrottlingNotificationManager
{
    /// <summary>
    /// This is the only member here that takes a single user id; UpdateThrottlingNotication has
    /// none of its own.
    /// </summary>
    void SetUserId(string userId);

    void UpdateThrottlingNotication(Configuration configuration, DateTime dateTime, APIThroughputState throttlingState, APIThroughputStateType direction, string statusMessage = "");

    IEnumerable<APIThroughputStatisticsEntity> GetAPIThrottlingsStatusForUsers(Configuration configuration, IEnumerable<string> userIdList);

    ThrottledUserCounts GetThrottledUserCounts(Configuration configuration);
}
