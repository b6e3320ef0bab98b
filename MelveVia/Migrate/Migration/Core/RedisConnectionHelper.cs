using MelveVia.Migrate.Common;
using NLog;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Net;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Keeps one multiplexer per cache name for the whole process.
    /// </summary>
    public static class RedisConnectionHelper
    {
        private static readonly Logger log = LogManager.GetLogger(nameof(RedisConnectionHelper));
        /// <summary>
        /// Serializes settings loading in GetRedisLocation, separately from the cache mutex.
        /// </summary>
        private static readonly object sqlConnectionStringLock = new object();

        private static readonly Dictionary<string, ConnectionMultiplexer> cachedConnections = new Dictionary<string, ConnectionMultiplexer>();

        /// <summary>
        /// Returns a cached reference to a connection multiplexer.  This is useful when doing repeated batch operations
        /// against the global lock database, or the password database.
        /// </summary>
        /// <param name="configuration">Tool config information.</param>
        /// <param name="requester">Name of code requesting the connection (NOT the requesting thread). Used for trace logging.</param>
        /// <param name="cacheName">Optional cache name.  If null, then the cache name will be 'default'.</param>
        /// <returns>ConnectionMultiplexer; it may need to be cast to a {GlobalLock,Password}ConnectionMultiplexer type.</returns>
        public static ConnectionMultiplexer GetCachedConnection(Configuration configuration, string requester, string cacheName = null)
        {
            return GetCachedConnection(configuration.SqlConnectionString, configuration.DatabaseProvider, requester, cacheName);
        }

        /// <summary>
        /// Returns a cached reference to a connection multiplexer.  This is useful when doing repeated batch operations
        /// against the global lock database, or the password database.
        /// </summary>
        /// <param name="sqlConnectionString">DB connection string.</param>
        /// <param name="databaseProvider">DB provider to use.</param>
        /// <param name="requester">Name of code requesting the connection (NOT the requesting thread). Used for trace logging.</param>
        /// <param name="cacheName">Optional cache name.  If null, then the cache name will be 'default'.</param>
        /// <returns>ConnectionMultiplexer; it may need to be cast to a {GlobalLock,Password}ConnectionMultiplexer type.</returns>
        public static ConnectionMultiplexer GetCachedConnection(string sqlConnectionString, DatabaseProvider databaseProvider, string requester, string? cacheName = null)
        {
            // A null requester only affects log text.
            if (requester == null)
            {
                requester = "(unknown)";
            }
            if (cacheName == null)
            {
                // Connections are cached by name only, so a later call with a different connection
                // string still gets the connection made for the first one.
                cacheName = "Default";
            }

            log.Trace("GetCachedConnection [{0}]", requester);
            // This is resolved before taking the lock, which means settings are loaded even when
            // the cache already has an entry.
            var redisLocation = GetRedisLocation(sqlConnectionString, databaseProvider);

            return MutexLocker.LockAndExecute(() =>
            {
                if (cachedConnections.ContainsKey(cacheName))
                {
                    log.Trace("Using cached connection [{0}]: Redis [{1}]", requester, SanitizeRedisConnectionString(redisLocation));
                    return cachedConnections[cacheName];
                }

                var connection = RetryHelper.GetDefault().Execute(
                    () => ConnectionMultiplexer.Connect($"{redisLocation},connectRetry=0,abortConnect=false"), "Redis connection");

                log.Trace("Establishing new connection [{0}]: Redis [{1}]", requester, SanitizeRedisConnectionString(redisLocation));

                // Event handlers are attached once, when the connection is first cached.
                RegisterConnectionEvents(cacheName, connection);
                cachedConnections[cacheName] = connection;

                return connection;
            }, nameof(RedisConnectionHelper));
        }

        private static void RegisterConnectionEvents(string cacheName, ConnectionMultiplexer connectionMultiplexer)
        {
            // if no cache passed in, do nothing
            if (string.IsNullOrEmpty(cacheName))
            {
                return;
            }

            if (connectionMultiplexer == null)
            {
                return;
            }

            connectionMultiplexer.ConnectionFailed += (sender, args) => log.Trace("[{0}] Redis connection failed; endpoint {1}, connection type {2}, exception {3}",
                cacheName, args.EndPoint, args.ConnectionType, args.Exception);

            connectionMultiplexer.ErrorMessage += (sender, args) => log.Error("[{0}] Redis error; endpoint {1}, message {2}",
                cacheName, args.EndPoint, args.Message);

            connectionMultiplexer.InternalError += (sender, args) => log.Error("[{0}] Redis internal error; endpoint {1}, connection type {2}, exception {3}",
                cacheName, args.EndPoint, args.ConnectionType, args.Exception);

            connectionMultiplexer.ConnectionRestored += (sender, args) => log.Trace("[{0}] Redis connection restored; endpoint {1}, connection type {2}",
                cacheName, args.EndPoint, args.ConnectionType);
        }

        /// <summary>
        /// Shut does Redis connection multiplexers.
        /// </summary>
        public static void Shutdown()
        {
            MutexLocker.LockAndExecute(() =>
            {
                // The connections are disposed but stay in the dictionary, so later lookups return
                // disposed instances.
                foreach (var connection in cachedConnections)
                {
                    try
                    {
                        connection.Value.Dispose();
                    }
                    catch (Exception ex)
                    {
                        log.Warn(ex, "Unable to shutdown connection {0}", connection.Key);
                    }
                }
            }, nameof(RedisConnectionHelper));
        }

        /// <summary>
        /// Redis settings in global settings take priority; otherwise the host comes from the
        /// database data source.
        /// </summary>
        private static string GetRedisLocation(string sqlConnectionString, DatabaseProvider databaseProvider)
        {
            lock (sqlConnectionStringLock)
            {
                var globalSettings = new GlobalSettings(sqlConnectionString, databaseProvider);
                globalSettings.Load();

                if (!String.IsNullOrEmpty(globalSettings.RedisLocation))
                {
                    log.Trace("Using Redis from Global Settings {0}", SanitizeRedisConnectionString(globalSettings.RedisLocation));
                    return globalSettings.RedisLocation;
                }

                var redisLocation = StringUtil.GetDataLocation(sqlConnectionString, databaseProvider);
                if (String.IsNullOrEmpty(redisLocation))
                {
                    throw new MissingDataException(String.Format("A connection could be not made to the database using the connection string {0}", sqlConnectionString));
                }

                // Removes an instance suffix, so "host\\inst" becomes "host".
                int index = redisLocation.IndexOf('\\');
                if (index != -1) redisLocation = redisLocation.Substring(0, index);

                log.Trace("Using Redis from Min Server {0}", SanitizeRedisConnectionString(redisLocation));
                return redisLocation;
            }
        }

        /// <summary>
        /// Masks everything after "password=" up to the next comma. "a,password=x,b" becomes
        /// "a,password=*******,b".
        /// </summary>
        private static string SanitizeRedisConnectionString(string constr)
        {
            if (string.IsNullOrEmpty(constr)) return constr;

            var sanitized = constr;
            int index = constr.IndexOf("password", StringComparison.OrdinalIgnoreCase);

            if (index > -1)
            {
                int appIndex = constr.IndexOf(",", index);
                // index + 9 keeps "password" plus one separator character.
                sanitized = (appIndex == -1) ? sanitized = sanitized.Substring(0, index + 9) + "*******" : sanitized = sanitized.Substring(0, index + 9) + "*******" + sanitized.Substring(appIndex);
            }
            return sanitized;
        }
    }
}
