/*
 * Builds failed-item retry records and reads them back from a per-user store. Both public methods
 * first validate their arguments and then check the retry feature flag from the injected features
 * configuration. When the flag is off, CreateFailedItemRetry returns null and GetFailedItems
 * returns an empty list. When it is on, the first copies its inputs into a new record, and the
 * second queries the user's store for records of one item type and export name.
 */
using System;
using System.Collections.Generic;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using NLog;

namespace MelveVia.Migrate.Migration.Core;

public class FailedItemManager : IFailedItemManager
{
    private readonly IFeaturesConfiguration _featuresConfiguration;

    public FailedItemManager(IFeaturesConfiguration featuresConfiguration)
    {
        _featuresConfiguration =
            featuresConfiguration ?? throw new ArgumentNullException(nameof(featuresConfiguration));
    }

    private static readonly Logger _logger = LogManager.GetLogger(nameof(FailedItemManager));

    public FailedItemRetry CreateFailedItemRetry(Configuration configuration, string userId, string itemId,
        MessageType messageType, Dictionary<string, string> sourceIds, string userExportName)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(itemId, nameof(itemId));
        ThrowIf.Argument.IsNull(sourceIds, nameof(sourceIds));

        // The argument checks run before this flag test, so bad arguments throw even when retry is
        // disabled. Callers must be ready for a null result when the flag is off.
        if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            return null;
        }

        // userExportName is not validated here, so a null or empty value is copied into the record
        // as is, unlike in GetFailedItems.
        return new FailedItemRetry
        {
            MigrationPlatformExport = configuration.MigrationPlatform,
            SourceIds = sourceIds,
            UserExportName = userExportName,
            MigrationItemType = messageType,
            Id = itemId,
            UserId = userId,
        };
    }

    public IEnumerable<FailedItemRetry> GetFailedItems(
        Configuration configuration,
        string userId,
        MessageType messageType,
        string userExportName)
    {
        ThrowIf.Argument.IsNull(configuration, nameof(configuration));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        ThrowIf.Argument.IsEmpty(userExportName, nameof(userExportName));

        if (!_featuresConfiguration.FeatureFailureItemsRetryEnabled)
        {
            return new List<FailedItemRetry>();
        }

        var dbAccess = DbAccessFactory.Create(configuration, typeof(FailedItemRetry), userId, true);
        // The message type is matched by its enum name text, so a stored row only matches when its
        // MigrationType holds that exact name.
        var keys = new Dictionary<string, object>
        {
            { "MigrationType", messageType.ToString() },
            { "UserExportName", userExportName },
        };

        return dbAccess.GetObjectsDeferred<FailedItemRetry>(keys);
    }
}
