/*
 * Resets or rebuilds a user's migration statistics before a migration starts or restarts. Each
 * public entry point prepares the main per-user UserStatistics row first. Only when parallel
 * processing is enabled does it then write ParallelStatistics rows for the parallel migration
 * types. Without a retry, the selected counters are zeroed. On a retry they are rebuilt, from an
 * archived snapshot on a first start or from a newly constructed UserStatistics on a restart, and
 * types that had failed items are rewritten. A single parallel type touches only its own keys and
 * adjusts the shared aggregate totals by difference, while database handles and the failed-item
 * lookup are created on first use.
 */
namespace MelveVia.Migrate.Migration.MigrationProcess.Utils
{
    using MelveVia.Grpc.Common.Models.Enums;
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Common.DI;
    using MelveVia.Migrate.Common.Extensions;
    using MelveVia.Migrate.Migration.Core;
    using MelveVia.Migrate.Migration.Core.ParallelMigration;
    using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
    using MelveVia.Migrate.Migration.Core.Util;
    using ObbeNo.DataAccess;
    using ObbeNo.DataAccess.Models;
    using ObbeNo.DataAccess.Repositories.Interfaces;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using static MelveVia.Migrate.Migration.Core.ParallelMigration.ParallelStatistics;

    /// <summary>
    /// Class used to reset statistics before starting a migration.
    /// </summary>
    public partial class MigrationStatisticsPreprocessor
    {
        /// <summary>
        /// Logger instance.
        /// </summary>
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MigrationStatisticsPreprocessor));

        /// <summary>
        /// Supplies the database connections, the application ID that is parsed as a GUID for
        /// archive lookups, and the import platform checked when building the NonCm type list.
        /// </summary>
        private readonly Configuration configuration;

        /// <summary>
        /// Read only when building the TypesToMigrate value for a NonCm parallel row.
        /// </summary>
        private readonly UserConfiguration userConfiguration;

        /// <summary>
        /// Not null-checked. It keys the UserStatistics row, filters archived entries, and is SHA-1
        /// hashed into each parallel row's ID.
        /// </summary>
        private readonly string userId;

        /// <summary>
        /// Gets a value indicating whether to divide data processing across multiple parallel migrations.
        /// </summary>
        private readonly bool runInParallel;

        /// <summary>
        /// When null, every archive lookup is skipped. A first-start retry of the main stats then
        /// falls back to initialization, and a RetryInitializing parallel row gets a SizeImported
        /// of 0.
        /// </summary>
        private readonly IArchiveStatisticMigrationRepository archiveRepository;

        /// <summary>
        /// Filled on first use by GetFailedItemTypes when the constructor received null, then
        /// reused.
        /// </summary>
        private IFailedItemTypesLookup failedItemTypesLookup;

        /// <summary>
        /// Database access class wrapper for the <see cref="UserStatistics"/> table.
        /// </summary>
        private IDbAccess userStatsDb;

        /// <summary>
        /// Database access class wrapper for the <see cref="ParallelStatistics"/> table.
        /// </summary>
        private IDbAccess parallelStatsDb;

        /// <summary>
        /// Database access class wrapper for the <see cref="ParallelStatistics"/> table.
        /// Used to ensure batch statistics are saved to the database before completing a migration.
        /// </summary>
        private IDbAccess flushingParallelStatsDb;

        /// <summary>
        /// Initializes a new instance of the <see cref="MigrationStatisticsPreprocessor"/> class.
        /// </summary>
        /// <param name="configuration">Migration configuration settings.</param>
        /// <param name="userConfiguration">Current user's migration configuration settings.</param>
        /// <param name="userId">The ID of the user to load statistics for.</param>
        /// <param name="runInParallel">Indicates whether to divide data processing across multiple parallel migrations.</param>
        /// <param name="archiveRepository">Optional repository used to read archived statistics.</param>
        /// <param name="failedItemTypesLookup">Optional lookup for failed item types; created on demand when not supplied.</param>
        public MigrationStatisticsPreprocessor(
            Configuration configuration,
            UserConfiguration userConfiguration,
            string userId,
            bool runInParallel,
            IArchiveStatisticMigrationRepository archiveRepository = null,
            IFailedItemTypesLookup failedItemTypesLookup = null)
        {
            // Only configuration and userConfiguration are validated; the optional dependencies
            // stay null until they are needed.
            this.configuration = configuration
                ?? throw new ArgumentNullException(nameof(configuration));
            this.userConfiguration = userConfiguration
                ?? throw new ArgumentNullException(nameof(userConfiguration));

            this.userId = userId;
            this.runInParallel = runInParallel;
            this.archiveRepository = archiveRepository;
            this.failedItemTypesLookup = failedItemTypesLookup;
        }

        /// <summary>
        /// Resets statistics in preparation for starting the migration.
        /// </summary>
        /// <param name="retryFailedItems">Whether to retry failed items.</param>
        public void PrepareForStart(bool retryFailedItems)
        {
            // Main stats are prepared first, then parallel rows. With ParallelMigrationType.None
            // the parallel step writes both the Sp and NonCm rows, but only when runInParallel is
            // set.
            PrepareMainStats(ParallelMigrationType.None, retryFailedItems, isRestart: false);
            PrepareParallelStats(ParallelMigrationType.None, retryFailedItems, isRestart: false);
        }

        /// <summary>
        /// Resets statistics in preparation for restarting the migration of the given parallel migration type.
        /// </summary>
        /// <param name="parallelMigrationType">Indicates the type of parallel migration being processed.</param>
        /// <param name="retryFailedItems">Whether to retry failed items.</param>
        public void PrepareForRestart(ParallelMigrationType parallelMigrationType, bool retryFailedItems)
        {
            // A specific parallel type is accepted only when this instance was built for parallel
            // runs. None is accepted either way and rebuilds the whole main row.
            if (!this.runInParallel && parallelMigrationType != ParallelMigrationType.None)
            {
                throw new ArgumentException(
                    $"The {nameof(ParallelMigrationType)} property of the argument is {parallelMigrationType}, but the value of the " +
                    $"{nameof(this.runInParallel)} private constructor field is false. To start a parallel migration, the constructor " +
                    $"field of the {nameof(MigrationStatisticsPreprocessor)} class instance must be true.",
                    nameof(parallelMigrationType));
            }

            // Passing isRestart true makes a retry rebuild main stats from a newly constructed
            // UserStatistics instead of the archive, and it selects a restart status for the
            // parallel rows.
            PrepareMainStats(parallelMigrationType, retryFailedItems, isRestart: true);
            PrepareParallelStats(parallelMigrationType, retryFailedItems, isRestart: true);
        }

        /// <summary>
        /// Selects the statistic rules a parallel type owns. Sp takes the rules whose TypeName is
        /// in ParallelSharePointMapTypes, CmNonSp takes only ContentManager, NonCm takes every
        /// remaining rule, and None or any other value takes all of TypeMaps. By construction,
        /// NonCm shares no rule with the other two.
        /// </summary>
        private static IEnumerable<StatisticRule> GetTypeMapsForMigrationType(ParallelMigrationType parallelMigrationType)
        {
            return parallelMigrationType switch
            {
                ParallelMigrationType.Sp => TypeMaps.Where(map => ParallelSharePointMapTypes.Contains(map.TypeName)),
                ParallelMigrationType.CmNonSp => TypeMaps.Where(map => map.TypeName == MapPlatformType.ContentManager),
                ParallelMigrationType.NonCm => TypeMaps.Where(
                    map => !ParallelSharePointMapTypes.Contains(map.TypeName) && map.TypeName != MapPlatformType.ContentManager),
                _ => TypeMaps
            };
        }

        /// <summary>
        /// Without a retry, the selected keys are simply zeroed. With a retry, previous values come
        /// from a fresh UserStatistics built with forceNonLocal on a restart, or from the user's
        /// entry in the latest archive on a first start. A null source falls back to zeroing inside
        /// ProcessMainStats.
        /// </summary>
        private void PrepareMainStats(ParallelMigrationType parallelMigrationType, bool retryFailedItems, bool isRestart)
        {
            // The loaded row is the save target. For parallel types it is also the source of the
            // per-type totals that are subtracted from the aggregates.
            UserStatistics mainUserStats = GetUserStatistics();

            if (!retryFailedItems)
            {
                Logger.Debug("Initializing main stats for {UserId} and migration type {MigrationType}...", userId, parallelMigrationType);

                InitializeMainStats(mainUserStats, parallelMigrationType);

                return;
            }

            Logger.Debug("Initializing main stats for retry of {UserId} and migration type {MigrationType}...", userId, parallelMigrationType);

            Dictionary<string, object> mainProperties = isRestart
                ? new UserStatistics(userId, this.configuration, forceNonLocal: true).AsDictionary()
                : this.GetArchivedUserStatistic()?.AsDictionary();

            Logger.Trace("Main stat archive found with ID: {MainStatId}", mainProperties);

            // Fetched once per call. For each rule, the result decides whether ProcessMainStats
            // copies the old values or rewrites them.
            var oldTypesWithFailedItems = GetFailedItemTypes().GetTypesWithFailedItems(userId);

            ProcessMainStats(mainUserStats, parallelMigrationType, mainProperties, oldTypesWithFailedItems);
        }

        private UserStatistics GetUserStatistics()
        {
            // UserId is set before Load so the object names the row even if nothing is found. The
            // Load result is not checked, so a missing row leaves the object as constructed.
            var mainUserStats = new UserStatistics { UserId = userId };
            UserStatsDb.Load(mainUserStats, userId);

            return mainUserStats;
        }

        private void InitializeMainStats(UserStatistics mainUserStats, ParallelMigrationType parallelMigrationType)
        {
            IEnumerable<StatisticRule> typeMaps = GetTypeMapsForMigrationType(parallelMigrationType);

            AddLinkParserStats(mainUserStats, parallelMigrationType);

            // The full reset owns every key and all aggregates, so it writes zeros directly. A
            // single parallel type shares the aggregates with other types, so it zeroes only its
            // own keys and then removes its share of each aggregate.
            if (parallelMigrationType == ParallelMigrationType.None)
            {
                // ToDictionary throws ArgumentException if two rules yield the same key, so keys
                // must be unique across the selected rules.
                var mainStatsDictionary = typeMaps.SelectMany(map => new[] { map.FirstKey, map.SecondKey, map.ThirdKey, map.FourthKey })
                    .Where(key => key != null)
                    .ToDictionary(k => k, k => (object)0);

                mainStatsDictionary[nameof(UserStatistics.OurBacklog)] = 0;
                mainStatsDictionary[nameof(UserStatistics.OurCount)] = 0;
                mainStatsDictionary[nameof(UserStatistics.TheirBacklog)] = 0;
                mainStatsDictionary[nameof(UserStatistics.TheirCount)] = 0;

                // Zero is a valid value for `SizeImported`.
                mainStatsDictionary[nameof(UserStatistics.SizeImported)] = 0;
                mainStatsDictionary[nameof(UserStatistics.RetriedItems)] = 0;
                mainStatsDictionary[nameof(UserStatistics.RetriedFailures)] = 0;
                mainStatsDictionary[nameof(UserStatistics.RetriedUsers)] = 0;

                // One save writes all the zeros, including the retry counters, which are reset
                // only on this full path.
                UserStatsDb.SaveSingleObject(mainUserStats, mainStatsDictionary);
                return;
            }
            else
            {
                var mainStatsDictionary = typeMaps.SelectMany(
                    map => new[] { map.FirstKey, map.SecondKey, map.ThirdKey, map.FourthKey })
                    .Where(key => key != null)
                    .ToDictionary(k => k, k => (object)0);

                UserStatsDb.SaveSingleObject(mainUserStats, mainStatsDictionary);

                // Each aggregate is lowered by the subset's per-type sum. For example, if the
                // subset's ThirdKey values are 5 and 7, TheirCount is incremented by -12, and
                // other types' contributions stay in place. SizeImported is lowered by the whole
                // loaded value rather than a per-type share.
                var backlogResetMap = new Dictionary<string, long>
                {
                    [nameof(UserStatistics.TheirBacklog)] = -this.GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, false, false),
                    [nameof(UserStatistics.OurCount)] = -this.GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, true, true),
                    [nameof(UserStatistics.TheirCount)] = -this.GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, true, false),
                    [nameof(UserStatistics.OurBacklog)] = -this.GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, false, true),
                    [nameof(UserStatistics.SizeImported)] = -mainUserStats.SizeImported
                };

                // Increment applies the negative deltas computed above, which are read from the
                // in-memory mainUserStats.
                UserStatsDb.Increment(mainUserStats, backlogResetMap);
            }
        }

        /// <summary>
        /// Only the full run and the CmNonSp run replace the link parser statistics with a new
        /// LinkParserUserStatistics. Sp and NonCm runs leave them as they are.
        /// </summary>
        private void AddLinkParserStats(UserStatistics mainUserStats, ParallelMigrationType parallelMigrationType)
        {
            switch (parallelMigrationType)
            {
                case ParallelMigrationType.None:
                case ParallelMigrationType.CmNonSp:
                    UserStatsDb.SaveSingleObject(
                        mainUserStats,
                        new Dictionary<string, object> { { nameof(UserStatistics.LinkParserStats), new LinkParserUserStatistics() } });
                    break;
            }
        }

        private void ProcessMainStats(
            UserStatistics mainUserStats,
            ParallelMigrationType parallelMigrationType,
            Dictionary<string, object> mainProperties,
            IReadOnlyCollection<MessageType> oldTypesWithFailedItems)
        {
            // Reached on a retry when no previous values are available. The retry then behaves
            // like a fresh start for the selected rules.
            if (mainProperties == null)
            {
                Logger.Warn("No previous user stat archive found. Initializing...");
                InitializeMainStats(mainUserStats, parallelMigrationType);

                return;
            }

            IEnumerable<StatisticRule> typeMaps = GetTypeMapsForMigrationType(parallelMigrationType);

            var dictionary = new Dictionary<string, object>();
            foreach (var map in typeMaps)
            {
                // A key missing from mainProperties gives null from GetValueOrDefault, which
                // ToInt32 turns into 0. A rule with a null key reads 0 and writes nothing for that
                // key.
                var oldOurCount = map.FirstKey is null ? 0 : ToInt32(mainProperties.GetValueOrDefault(map.FirstKey));
                var oldTheirCount = map.ThirdKey is null ? 0 : ToInt32(mainProperties.GetValueOrDefault(map.ThirdKey));
                var oldOurBacklog = map.SecondKey is null ? 0 : ToInt32(mainProperties.GetValueOrDefault(map.SecondKey));
                var oldTheirBacklog = map.FourthKey is null ? 0 : ToInt32(mainProperties.GetValueOrDefault(map.FourthKey));

                // For a type with failed items, the FirstKey count is set to the old ThirdKey
                // count and both backlogs are set to 0. For example, their count 100, our count 90
                // and backlogs 3 and 4 become 100, 100, 0 and 0. Types without failed items keep
                // all four old values.
                if (HasFailedItems(map, oldTypesWithFailedItems))
                {
                    if (map.FirstKey is not null)
                    {
                        dictionary[map.FirstKey] = oldTheirCount;
                    }

                    if (map.ThirdKey is not null)
                    {
                        dictionary[map.ThirdKey] = oldTheirCount;
                    }

                    if (map.SecondKey is not null)
                    {
                        dictionary[map.SecondKey] = 0;
                    }

                    if (map.FourthKey is not null)
                    {
                        dictionary[map.FourthKey] = 0;
                    }
                }
                else
                {
                    if (map.FirstKey is not null)
                    {
                        dictionary[map.FirstKey] = oldOurCount;
                    }

                    if (map.ThirdKey is not null)
                    {
                        dictionary[map.ThirdKey] = oldTheirCount;
                    }

                    if (map.SecondKey is not null)
                    {
                        dictionary[map.SecondKey] = oldOurBacklog;
                    }

                    if (map.FourthKey is not null)
                    {
                        dictionary[map.FourthKey] = oldTheirBacklog;
                    }
                }
            }

            // SizeImported and RetriedItems are carried over only on a full run; per-type runs
            // leave them untouched in the row.
            if (parallelMigrationType == ParallelMigrationType.None)
            {
                dictionary[nameof(UserStatistics.SizeImported)] = ToInt64(mainProperties.GetValueOrDefault(nameof(UserStatistics.SizeImported)));
                dictionary[nameof(UserStatistics.RetriedItems)] = ToInt64(mainProperties.GetValueOrDefault(nameof(UserStatistics.RetriedItems)));
            }

            // Totals are summed from the rebuilt per-type values, and keys starting with Link are
            // skipped so link parser counters are not folded in. The (int) unbox works because
            // every per-type value went through ToInt32. The long SizeImported and RetriedItems
            // entries do not match these suffixes. For example, two OurCount keys holding 10 and 5
            // give an OurCount of 15.
            var newThirdPartyCountTotal = dictionary.Where(kvp => kvp.Key.EndsWith("TheirCount") && !kvp.Key.StartsWith("Link")).Sum(kvp => (int)kvp.Value);
            var newOurCountTotal = dictionary.Where(kvp => kvp.Key.EndsWith("OurCount") && !kvp.Key.StartsWith("Link")).Sum(kvp => (int)kvp.Value);
            var newOurBacklogTotal = dictionary.Where(kvp => kvp.Key.EndsWith("OurBacklog") && !kvp.Key.StartsWith("Link")).Sum(kvp => (int)kvp.Value);
            var newTheirBacklogTotal = dictionary.Where(kvp => kvp.Key.EndsWith("TheirBacklog") && !kvp.Key.StartsWith("Link")).Sum(kvp => (int)kvp.Value);

            if (parallelMigrationType == ParallelMigrationType.None)
            {
                // Completes the type total calculations, these do not need to be recalculated during parallel migrations
                // since they are tracked from the root.
                dictionary[nameof(UserStatistics.TheirCount)] = newThirdPartyCountTotal;
                dictionary[nameof(UserStatistics.OurCount)] = newOurCountTotal;
                dictionary[nameof(UserStatistics.OurBacklog)] = newOurBacklogTotal;
                dictionary[nameof(UserStatistics.TheirBacklog)] = newTheirBacklogTotal;

                UserStatsDb.SaveSingleObject(mainUserStats, dictionary);
                return;
            }

            // For a single type, each aggregate is corrected by difference: the new subset total
            // minus the subset total in mainUserStats. For example, loaded OurCount keys summing
            // to 40 and rebuilt ones summing to 55 give an increment of 15. This map is built
            // before the save below, so it reads the values as loaded.
            var incrementMap = new Dictionary<string, long>
            {
                [nameof(UserStatistics.OurBacklog)] = newOurBacklogTotal - GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, false, true),
                [nameof(UserStatistics.OurCount)] = newOurCountTotal - GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, true, true),
                [nameof(UserStatistics.TheirBacklog)] = newTheirBacklogTotal - GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, false, false),
                [nameof(UserStatistics.TheirCount)] = newThirdPartyCountTotal - GetBacklogToOurCountTotal(mainUserStats, parallelMigrationType, true, false),
            };

            // The per-type values are written first, then the aggregate deltas are applied.
            UserStatsDb.SaveSingleObject(mainUserStats, dictionary);
            UserStatsDb.Increment(mainUserStats, incrementMap);
        }

        /// <summary>
        /// Translates a rule's platform type into the MessageType used by the failed-item lookup.
        /// ContentManager is matched through MessageType.Chat, and any other platform type counts
        /// as having no failed items.
        /// </summary>
        private bool HasFailedItems(StatisticRule map, IReadOnlyCollection<MessageType> oldTypesWithFailedItems)
        {
            switch (map.TypeName)
            {
                case MapPlatformType.Exchange:
                    return oldTypesWithFailedItems.Contains(MessageType.Exchange);
                case MapPlatformType.SharePoint:
                    return oldTypesWithFailedItems.Contains(MessageType.SharePoint);
                case MapPlatformType.ContentManager:
                    return oldTypesWithFailedItems.Contains(MessageType.Chat);
                default: return false;
            }
        }

        /// <summary>
        /// Sums one of the four per-type keys over the rules of the given parallel type, reading
        /// values from the in-memory userStatistics. Null keys and missing values count as 0.
        /// </summary>
        private long GetBacklogToOurCountTotal(UserStatistics userStatistics, ParallelMigrationType parallelMigrationType, bool useOur, bool isRetry)
        {
            var userStatisticsDict = userStatistics.AsDictionary();

            return GetTypeMapsForMigrationType(parallelMigrationType).Sum(map => GetMapCount(map));
            int GetMapCount(StatisticRule map)
            {
                // Key mapping for the four flag combinations. useOur with isRetry gives FirstKey,
                // useOur alone gives ThirdKey, isRetry alone gives SecondKey, and neither gives
                // FourthKey. The totals reset the aggregate field whose name matches the flag
                // names at each call site.
                var key = useOur ? isRetry ? map.FirstKey : map.ThirdKey : isRetry ? map.SecondKey : map.FourthKey;
                return key != null ? ToInt32(userStatisticsDict.GetValueOrDefault(key)) : 0;
            }
        }

        /// <summary>
        /// Gets the most recent stats row from the archive database, if there is one.
        /// </summary>
        /// <returns>The most recent stats row from the archive database.</returns>
        private UserStatisticArchiveEntry GetArchivedUserStatistic()
        {
            var archiveId = this.GetLatestArchiveId();
            if (archiveId == null)
            {
                return null;
            }

            // Only the first entry for this user is used; a null result from the repository or no
            // matching entry yields null.
            var archivedStatEntries = this.archiveRepository
                .GetUserStatistics(this.GetApplicationId(), archiveId.Value);
            return archivedStatEntries?.FirstOrDefault(entry => entry.UserId == userId);
        }

        private int? GetLatestArchiveId()
        {
            // Returns null when no repository was supplied or no archive exists, and callers treat
            // that as having no previous statistics.
            if (this.archiveRepository == null)
            {
                Logger.Warn("No archive repository configured - skipping archive-based statistics preprocessing.");
                return null;
            }

            var latestArchive = this.archiveRepository.GetLatestArchive(this.GetApplicationId());
            if (latestArchive == null)
            {
                Logger.Warn("No archive found - skipping archive-based statistics preprocessing.");
                return null;
            }

            return latestArchive.Id;
        }

        /// <summary>
        /// Gets the application ID from the configuration.
        /// </summary>
        /// <returns>The application ID.</returns>
        private Guid GetApplicationId()
        {
            // Guid.Parse throws if ApplicationName is not a GUID, so every archive lookup requires
            // it to hold one.
            return Guid.Parse(this.configuration.ApplicationName);
        }

        /// <summary>
        /// Converts an object to an integer, treating null as zero.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The integer value, or 0 if null.</returns>
        private static int ToInt32(object value)
        {
            // The int case avoids Convert. Other values go through Convert.ToInt32, which throws
            // OverflowException for a number outside the int range, FormatException for a
            // non-numeric string and InvalidCastException for a value that is not IConvertible.
            return value switch
            {
                int intValue => intValue,
                null => 0,
                _ => Convert.ToInt32(value),
            };
        }

        /// <summary>
        /// Converts an object to a long, treating null as zero.
        /// </summary>
        /// <param name="value">The value to convert.</param>
        /// <returns>The long value, or 0 if null.</returns>
        private static long ToInt64(object value)
        {
            // Follows the same pattern as ToInt32 for 64-bit values and is used for SizeImported
            // and RetriedItems.
            return value switch
            {
                long longValue => longValue,
                null => 0L,
                _ => Convert.ToInt64(value),
            };
        }

        /// <summary>
        /// Does nothing unless runInParallel is set. None expands to the Sp and NonCm rows, and no
        /// CmNonSp row is written on that path.
        /// </summary>
        private void PrepareParallelStats(ParallelMigrationType parallelMigrationType, bool isRetry, bool isRestart)
        {
            if (!this.runInParallel)
            {
                return;
            }

            var statusType = DetermineParallelStatsStatusType(parallelMigrationType, isRetry, isRestart);

            if (parallelMigrationType is ParallelMigrationType.None)
            {
                EstablishParallelStats(ParallelMigrationType.Sp, statusType);
                EstablishParallelStats(ParallelMigrationType.NonCm, statusType);

                return;
            }

            EstablishParallelStats(parallelMigrationType, statusType);
        }

        /// <summary>
        /// No retry gives Initializing, and a first-start retry gives RetryInitializing. A restart
        /// retry of a specific type gives RetryRestarting, and a restart retry with None gives
        /// RetryChildRestarting. PrepareForStart passes isRestart false, so the two restart
        /// statuses arise only from PrepareForRestart.
        /// </summary>
        private static ParallelStatsStatusType DetermineParallelStatsStatusType(
            ParallelMigrationType parallelMigrationType,
            bool isRetry,
            bool isRestart)
        {
            if (!isRetry)
            {
                return ParallelStatsStatusType.Initializing;
            }

            if (!isRestart)
            {
                return ParallelStatsStatusType.RetryInitializing;
            }

            if (parallelMigrationType != ParallelMigrationType.None)
            {
                return ParallelStatsStatusType.RetryRestarting;
            }

            return ParallelStatsStatusType.RetryChildRestarting;
        }

        private void EstablishParallelStats(
            ParallelMigrationType parallelMigrationType,
            ParallelStatsStatusType statusType)
        {
            // The child ID depends only on the user and the type, so repeat runs update the same
            // row through allowUpdate instead of adding a new one.
            var childId = $"{StringUtil.SHA1(this.userId)}:{parallelMigrationType}";
            // SizeImported is computed inside this initializer, before either save below. A retry
            // therefore reads the previous row under the same ID before it is overwritten. The ID
            // is the SHA-1 of the user ID followed by a colon and the type name, such as Sp.
            var newParallelMigration = new ParallelStatistics
            {
                Id = childId,
                UserId = this.userId,
                ParallelMigrationType = parallelMigrationType,
                Status = ParallelStatisticsGetStatusType.GetParallelStatusType(statusType),
                State = MigrationState.Created,
                SizeImported = GetParallelMigrationSizeImported(statusType, parallelMigrationType, childId),
                ResultStatus = ResultStatus.Success,
                StartedOnUtc = string.Empty,
                CompletedOnUtc = string.Empty,
                TypesToMigrate = this.GetTypesToMigrateForParallelMigrationType(parallelMigrationType),
            };

            // The flushing instance is written first so the row reaches the database immediately,
            // then the regular instance saves the same object. Both allow updates because the ID
            // repeats across runs.
            FlushingParallelStatsDb.Save(newParallelMigration, allowUpdate: true);
            ParallelStatsDb.Save(newParallelMigration, allowUpdate: true);
        }

        /// <summary>
        /// Picks where the previous SizeImported comes from. A first-start retry uses the archived
        /// parallel entry, a child restart uses the flushing store, and a single-type restart uses
        /// the regular store. Non-retry statuses start at 0.
        /// </summary>
        private long GetParallelMigrationSizeImported(ParallelStatsStatusType statusType, ParallelMigrationType parallelMigrationType, string childId)
        {
            return statusType switch
            {
                ParallelStatsStatusType.RetryInitializing => this.GetRootStatsSizeImported(parallelMigrationType),
                ParallelStatsStatusType.RetryChildRestarting => this.GetLatestChildSizeImported(childId),
                ParallelStatsStatusType.RetryRestarting => this.GetLatestRootSizeImported(childId),
                _ => 0
            };
        }

        private long GetLatestChildSizeImported(string childId)
        {
            var latestChildParallelStatistics = new ParallelStatistics();
            // A false result from Load means there is no row under this ID; the size then falls
            // back to 0 with a warning.
            if (!FlushingParallelStatsDb.Load(latestChildParallelStatistics, childId))
            {
                Logger.Warn("Latest child parallel statistics not found for user {UserId}. Cannot determine child size imported for retry.", childId);

                return 0;
            }

            return latestChildParallelStatistics.SizeImported;
        }

        private long GetLatestRootSizeImported(string rootId)
        {
            var rootParallelStatistics = new ParallelStatistics();
            // Receives the child ID built in EstablishParallelStats and reads it through the
            // regular store; a missing row yields 0.
            if (!ParallelStatsDb.Load(rootParallelStatistics, rootId))
            {
                Logger.Warn("Latest root parallel statistics not found for user {UserId}. Cannot determine parent size imported for retry.", rootId);

                return 0;
            }

            return rootParallelStatistics.SizeImported;
        }

        private long GetRootStatsSizeImported(ParallelMigrationType parallelMigrationType)
        {
            // Uses the same archive checks as the main stats, so a missing repository or archive
            // yields 0.
            var archiveId = this.GetLatestArchiveId();
            if (archiveId == null)
            {
                return 0;
            }

            // The archive query is limited to this user, and the entry must also match the
            // parallel type. A null result or no match yields 0 with a warning.
            var rootStatsEntry = this.archiveRepository
                .GetParallelStatistics(archiveId.Value, new System.Collections.Generic.List<string> { this.userId })
                ?.FirstOrDefault(entry =>
                    entry.UserId == this.userId && entry.ParallelMigrationType == parallelMigrationType);

            if (rootStatsEntry == null)
            {
                Logger.Warn("Root stats entry not found for migration type {ParallelMigrationType} and user {UserId}. Cannot determine root size imported for restart.", parallelMigrationType, this.userId);
                return 0;
            }

            return rootStatsEntry.SizeImported;
        }

        /// <summary>
        /// Sp and CmNonSp rows record their own type name, NonCm rows record the enabled item
        /// types, and any other value records an empty string.
        /// </summary>
        private string GetTypesToMigrateForParallelMigrationType(ParallelMigrationType parallelMigrationType) => parallelMigrationType switch
        {
            ParallelMigrationType.Sp => nameof(ParallelMigrationType.Sp),
            ParallelMigrationType.CmNonSp => nameof(ParallelMigrationType.CmNonSp),
            ParallelMigrationType.NonCm => GetNonCmTypesToMigrateForParallelMigrationType(),
            _ => string.Empty,
        };

        private string GetNonCmTypesToMigrateForParallelMigrationType()
        {
            var types = new List<string>();
            if (userConfiguration.ProcessCalendar)
            {
                types.Add(ModelType.Calendar);
            }

            if (userConfiguration.ProcessContacts)
            {
                types.Add(ModelType.Contact);
            }

            if (userConfiguration.ProcessGoogleChat)
            {
                types.Add(ModelType.Chat);
            }

            // Channels map to the Chat model type on a Google import and to SlackChannel
            // otherwise.
            if (userConfiguration.ProcessChannels)
            {
                if (PlatformHelper.IsGoogleImport(configuration.MigrationPlatformImport))
                {
                    types.Add(ModelType.Chat);
                }
                else
                {
                    types.Add(ModelType.SlackChannel);
                }
            }

            if (userConfiguration.ProcessMail)
            {
                types.Add(ModelType.Mail);
            }

            if (userConfiguration.ProcessNotes)
            {
                types.Add(ModelType.StickyNote);
            }

            if (userConfiguration.ProcessSites)
            {
                types.Add(ModelType.SpSite);
            }

            if (userConfiguration.ProcessTasks)
            {
                types.Add(ModelType.Task);
            }

            // Sorting makes the joined string independent of the order of the checks above, so the
            // same settings give the same value. No enabled flag gives an empty string.
            types.Sort();
            return string.Join(",", types);
        }

        private IFailedItemTypesLookup GetFailedItemTypes()
        {
            // Created once from the configuration and a repository factory resolved from the DI
            // container, then cached in the field for later calls.
            return this.failedItemTypesLookup ??= new FailedItemTypesLookup(
                this.configuration,
                DIProvider.Resolve<IRepositoryFactory>());
        }

        /// <summary>
        /// Gets the <see cref="IDbAccess"/> instance to access the <see cref="UserStatistics"/> table.
        /// </summary>
        private IDbAccess UserStatsDb
        {
            get
            {
                // Created on first access and reused for every later load, save and increment on
                // the main row.
                return this.userStatsDb ??= DbAccessFactory.Create(
                    this.configuration,
                    typeof(UserStatistics),
                    sqlite: false);
            }
        }

        /// <summary>
        /// Gets the <see cref="IDbAccess"/> instance to access the <see cref="ParallelStatistics"/> table.
        /// </summary>
        private IDbAccess ParallelStatsDb
        {
            get
            {
                // Targets the same table as FlushingParallelStatsDb but with sqlite false. The two
                // are separate instances and are written one after the other.
                return this.parallelStatsDb ??= DbAccessFactory.Create(
                    this.configuration,
                    typeof(ParallelStatistics),
                    sqlite: false);
            }
        }

        /// <summary>
        /// Gets the <see cref="IDbAccess"/> instance to access the <see cref="ParallelStatistics"/> table. Flushes writes to the database instantly.
        /// </summary>
        private IDbAccess FlushingParallelStatsDb
        {
            get
            {
                // With sqlite true, this instance is also the store read back for
                // RetryChildRestarting sizes.
                return this.flushingParallelStatsDb ??= DbAccessFactory.Create(
                    this.configuration,
                    typeof(ParallelStatistics),
                    sqlite: true);
            }
        }

        /// <summary>
        /// Describes the statistic keys tracked for one item type.
        /// </summary>
        private sealed record StatisticRule(string FirstKey, string SecondKey, string ThirdKey, string FourthKey, string TypeName);
    }
}
