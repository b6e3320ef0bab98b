/*
 * Finds import targets that receive more than one processed source account, seeds a statistics
 * table with one row per such source, and then keeps those rows updated. The constructor builds
 * the map from configuration. Only when the map has entries does it create the table, open
 * database access and insert the initial rows, so Synchronize and the database work depend on that
 * setup having run. Rows are identified by joining export name and import name. The subtract and
 * clone helpers build new UserStatistics objects by reflection from the dictionary form of other
 * statistics.
 */
namespace MelveVia.Migrate.Migration.Core
{
    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core.Interfaces;
    using NLog;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;

    public class MultipleSourceAccountStatisticsSynchronizer : IMultipleSourceAccountStatisticsSynchronizer
    {
        private static readonly Logger log = LogManager.GetLogger(el.azs(266325795));
        private readonly Configuration _configuration;
        /// <summary>
        /// Keyed by import name, and each list holds the configurations that share it. The
        /// constructor replaces this with the built map, which is null if building failed.
        /// </summary>
        private readonly Dictionary<string, List<UserConfiguration>> _multipleSourceAccountMap = [];
        /// <summary>
        /// True only when the map is non-null and non-empty, and it gates all database work in
        /// Synchronize.
        /// </summary>
        private readonly bool _requiresSynchronization;
        /// <summary>
        /// Assigned only inside SendInitialStatistics, so it stays null when synchronization is not
        /// required or setup fails before the assignment.
        /// </summary>
        private IDbAccess _dbAccess;

        /// <summary>
        /// Id for a configuration is its export name followed by its import name, so export "a" and
        /// import "b" give "ab".
        /// </summary>
        public string GetUniqueStatisticsId(UserConfiguration userConfiguration)
        {
            return GetUniqueStatisticsId(userConfiguration.ExportName, userConfiguration.ImportName);
        }

        /// <summary>
        /// Id for live statistics is built from UserExportName and UserId, and it matches the
        /// configuration form when UserId holds the import name.
        /// </summary>
        public string GetUniqueStatisticsId(IUserStatistics statistics)
        {
            return GetUniqueStatisticsId(statistics.UserExportName, statistics.UserId);
        }

        public MultipleSourceAccountStatisticsSynchronizer(Configuration configuration)
        {
            _configuration = configuration;
            _multipleSourceAccountMap = BuildMultipleSourceAccountMap(_configuration);
            _requiresSynchronization = _multipleSourceAccountMap != null && _multipleSourceAccountMap.Any();
            if (_requiresSynchronization)
            {
                // Initial rows are written during construction, so creating this object touches
                // the database.
                SendInitialStatistics();
            }
        }

        public Dictionary<string, Dictionary<string, object>> BuildStatisticsToSend(
            IUserStatistics statistics
        )
        {
            // The map is keyed by import name, so statistics whose UserId is not a shared import
            // target yield null.
            if (!_multipleSourceAccountMap.ContainsKey(statistics.UserId))
            {
                return null;
            }
            Dictionary<string, Dictionary<string, object>> dictionary
                = new Dictionary<string, Dictionary<string, object>>();
            Dictionary<string, object> dictionary2 = statistics.AsDictionary();
            string uniqueStatisticsId = GetUniqueStatisticsId(statistics);
            // Puts the unique id into the row under the same column name that Synchronize passes
            // to BulkUpdate as its key.
            dictionary2.Add(el.azs(266325745), uniqueStatisticsId);
            // The outer key is the unique id, which makes a one-entry batch.
            dictionary.Add(uniqueStatisticsId, dictionary2);
            return dictionary;
        }

        public void Synchronize(IUserStatistics statistics)
        {
            if (!_requiresSynchronization)
            {
                return;
            }
            try
            {
                // Checked here as well, so the trace line is only written for mapped users.
                if (!_multipleSourceAccountMap.ContainsKey(statistics.UserId))
                {
                    return;
                }
                log.Trace(el.azs(266325728), statistics.UserId, statistics.UserExportName);
                Dictionary<string, Dictionary<string, object>> dictionary
                    = BuildStatisticsToSend(statistics);
                if (dictionary != null)
                {
                    // Updates the row seeded by SendInitialStatistics, matched on the unique-id
                    // column added in BuildStatisticsToSend.
                    _dbAccess.BulkUpdate(
                        dictionary,
                        el.azs(266325745)
                    );
                }
            }
            catch (Exception exception)
            {
                // Errors are logged and swallowed, so a failed update never stops the caller.
                log.Error(exception, el.azs(266325612));
            }
        }

        public Dictionary<string, List<UserConfiguration>> BuildMultipleSourceAccountMap(
            Configuration configuration
        )
        {
            try
            {
                // Keeps processed configurations whose export and import object types match,
                // groups them by import name, and keeps groups with more than one member. Three
                // configurations importing into "t" give key "t" with three entries, while a lone
                // one importing into "u" is dropped.
                IEnumerable<System.Linq.IGrouping<string, UserConfiguration>> source
                    = from c in configuration.UserConfigurations
                      where c.ProcessUser && c.ExportObjectType == c.ObjectType
                      group c by c.ImportName into c
                      where c.Count() > 1
                      select c;
                Dictionary<string, List<UserConfiguration>> dictionary
                    = new Dictionary<string, List<UserConfiguration>>();
                foreach (System.Linq.IGrouping<string, UserConfiguration> item in source)
                {
                    dictionary.Add(item.Key, item.ToList());
                }
                return dictionary;
            }
            catch (Exception exception)
            {
                log.Error(exception, el.azs(266325531));
                // Returning null here leaves synchronization disabled in the constructor.
                return null;
            }
        }

        private void SendInitialStatistics()
        {
            try
            {
                log.Trace(el.azs(266325457));
                // The table is created before database access is built and the schema is checked,
                // so both of those see it.
                DatabaseCreator.CreateMultipleSourceAccountStatisticsTable(_configuration);
                _dbAccess = DbAccessFactory.Create(
                    _configuration,
                    typeof(MultipleSourceAccountUserStatistics)
                );
                _dbAccess.CheckSchema();
                // One tag set is reused for every row. The first entry is fixed, the state starts
                // as Waiting, and the last two entries are overwritten for each configuration.
                Dictionary<string, object> tags
                    = new Dictionary<string, object>
                    {
                        { el.azs(266335328), el.azs(266325423) },
                        {
                            el.azs(266335180),
                            MigrationState.Waiting.ToString()
                        },
                        {
                            el.azs(266292487),
                            string.Empty
                        },
                        {
                            el.azs(266285666),
                            string.Empty
                        }
                    };
                foreach (
                    string sourceAccountHash in _multipleSourceAccountMap.Select(o => o.Key)
                )
                {
                    foreach (UserConfiguration userConfiguration

                        in _multipleSourceAccountMap[sourceAccountHash])
                    {
                        tags[el.azs(266292487)]
                            = userConfiguration.ExportName;
                        tags[el.azs(266285666)]
                            = userConfiguration.ImportName;
                        string uniqueStatisticsId
                            = GetUniqueStatisticsId(userConfiguration);
                        // Inserts one empty statistics row per configuration, keyed by that
                        // configuration's unique id.
                        _dbAccess.BulkInsert(
                            [uniqueStatisticsId],
                            tags,
                            new MultipleSourceAccountUserStatistics()
                        );
                    }
                }
            }
            catch (Exception exception)
            {
                // A failure here is only logged, and construction still completes.
                log.Error(exception, el.azs(266325404));
            }
        }

        public IUserStatistics SubtractStatistics(
            IUserStatistics minuend,
            IUserStatistics subtrahend
        )
        {
            IUserStatistics result;
            try
            {
                // Only UserId and SlaveId come from the minuend, and other non-numeric properties
                // stay at their defaults.
                UserStatistics userStatistics
                    = new UserStatistics { UserId = minuend.UserId, SlaveId = minuend.SlaveId };
                Dictionary<string, object> dictionary = minuend.AsDictionary();
                Dictionary<string, object> dictionary2 = subtrahend.AsDictionary();
                Type type = userStatistics.GetType();
                // Walks the subtrahend's entries, so only its int and long values are subtracted.
                // A minuend value of 10 and a subtrahend value of 3 set the property to 7.
                foreach (KeyValuePair<string, object> keyValuePair in dictionary2)
                {
                    object value = keyValuePair.Value;
                    if (value != null)
                    {
                        if (value.GetType() == typeof(int) || value.GetType() == typeof(long))
                        {
                            object obj
                                = (value != null)
                                    ? ((dynamic)dictionary[keyValuePair.Key] - (dynamic)value)
                                    : dictionary[keyValuePair.Key];
                            // Each key must name a UserStatistics property. If it does not, the
                            // null result makes SetValue throw and the method returns null.
                            dynamic val2 = type.GetProperty(keyValuePair.Key);
                            val2.SetValue(userStatistics, obj, null);
                        }
                    }
                }
                result = userStatistics;
            }
            catch (Exception exception)
            {
                // A key missing from the minuend or a failed assignment ends here, and the method
                // returns null instead of a partial result.
                log.Error(exception, el.azs(266325311));
                result = null;
            }
            return result;
        }

        public IUserStatistics CloneStatistics(IUserStatistics source)
        {
            IUserStatistics result;
            try
            {
                UserStatistics userStatistics = new UserStatistics();
                Type type = userStatistics.GetType();
                foreach (
                    var valuePair
                        in source.AsDictionary()
                )
                {
                    // Any dictionary key without a matching property makes the whole clone fail
                    // and return null.
                    dynamic val = type.GetProperty(valuePair.Key);
                    val.SetValue(userStatistics, valuePair.Value, null);
                }
                result = userStatistics;
            }
            catch (Exception exception)
            {
                log.Error(exception, el.azs(266325263));
                result = null;
            }
            return result;
        }

        private string GetUniqueStatisticsId(string userId, string slaveId)
        {
            // No separator is placed between the two parts.
            return string.Format("{0}{1}", userId, slaveId);
        }
    }
}
