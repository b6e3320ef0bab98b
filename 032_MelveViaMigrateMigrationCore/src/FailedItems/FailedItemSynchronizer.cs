using System;
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Configs;
using NLog;

namespace MelveVia.Migrate.Migration.Core.FailedItems;

/// <summary>
/// Checks both dependencies for null when constructed; passing null throws ArgumentNullException.
/// </summary>
public class FailedItemSynchronizer : IFailedItemSynchronizer
{
    private static readonly Logger _logger = LogManager.GetLogger("FailedItemSynchronizer");

    private readonly IFeaturesConfiguration _featuresConfiguration;
    private readonly SqlDatabase.Interfaces.IRepositoryFactory _repositoryFactory;

    public FailedItemSynchronizer(IFeaturesConfiguration featuresConfiguration,
        SqlDatabase.Interfaces.IRepositoryFactory repositoryFactory)
    {
        _featuresConfiguration = featuresConfiguration
                                 ?? throw new ArgumentNullException(nameof(featuresConfiguration));
        _repositoryFactory = repositoryFactory
                             ?? throw new ArgumentNullException(nameof(repositoryFactory));
    }
}
