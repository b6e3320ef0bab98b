/*
 * Turns a migration configuration plus per-user statistics into ManageAPIData snapshots,
 * serializes them as a camelCase JSON array, and posts them with a base64-encoded license key
 * header. GetManageStats builds each snapshot, and both SendManageData overloads and
 * SendBatchManageData funnel into CreateManageRequest and then ExecuteManageRequest. The HTTP call
 * runs on a newly started thread, so the send methods return before any response arrives. Apart
 * from the null-argument checks in SendBatchManageData, failures are logged and swallowed, and
 * callers get no result back.
 */
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Core.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using NLog;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;

namespace MelveVia.Migrate.Migration.Core
{
    public static class ManageHelper
    {
        #region Private Constants
        private static readonly Logger log = LogManager.GetLogger(nameof(ManageHelper));
        #endregion

        /// <summary>
        /// Shared by every send; each client.Execute call is wrapped by this executer.
        /// </summary>
        private static IRetryExecuter _executer = new RetryExecuterBase();
        /// <summary>
        /// Guards creation of the REST client inside the worker threads.
        /// </summary>
        private static object _lockRestClientObject = new object();

        #region Public Methods
        /// <summary>
        /// Returns null rather than throwing when config or stats is null, because ValidateInput
        /// throws and the catch logs and returns null. Callers treat null as "nothing to send".
        /// </summary>
        public static ManageAPIData GetManageStats(Configuration config, IUserStatistics stats)
        {
            ManageAPIData result = new ManageAPIData();

            try
            {
                ValidateInput(config, stats);

                if (config != null)
                {
                    result.ConfigurationId = config.ApplicationName;
                    result.ConfigurationName = config.ConfigurationName;
                    // Unix seconds: a start time one minute after the epoch (UTC) gives 60. A
                    // DateTime whose Kind is Local or Unspecified is read with the local offset.
                    result.RunDate = new DateTimeOffset(config.LastMigrationStartTime).ToUnixTimeSeconds();
                    // Enums are cast to int so the JSON carries numbers.
                    result.MigrationPhase = (int)config.MigrationPhase;
                    result.SourcePlatform = (int)config.MigrationPlatform;
                }

                if (stats != null)
                {
                    result.MigrationState = (int)stats.State;
                    result.MigrationStatus = stats.Status;
                    result.UserEmail = stats.UserExportName;
                    result.UserStableId = stats.UserId;
                }
            }
            catch (Exception ex)
            {
                log.Error(nameof(GetManageStats), ex.Message);
                return null;
            }

            return result;
        }

        /// <summary>
        /// Wraps the single snapshot in a one-element list so the payload has the same array shape
        /// as the batch overload.
        /// </summary>
        public static void SendManageData(Configuration config, IUserStatistics stats = null, IRestClient client = null)
        {
            try
            {
                ManageAPIData data = GetManageStats(config, stats);

                if (data != null)
                {
                    List<ManageAPIData> list = new List<ManageAPIData> { data };
                    string json = JsonConvert.SerializeObject(list, new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                    RestRequest request = CreateManageRequest(config.LicenseKey, list, json);

                    // Returns as soon as the worker thread starts.
                    ExecuteManageRequest(config.LicenseKey, client, json, request);
                }
            }
            catch (Exception ex)
            {
                log.Warn(nameof(SendManageData), ex.Message);
            }
        }

        /// <summary>
        /// Mutates the caller's list. If every entry lacks an id, an empty array "[]" is still
        /// posted.
        /// </summary>
        public static void SendManageData(List<ManageAPIData> data, string licenceKey, IRestClient client = null)
        {
            try
            {
                ValidateInput(data, licenceKey);

                //remove the elements without a valid UserStableId
                data.RemoveAll(x => string.IsNullOrEmpty(x.UserStableId));

                string json = JsonConvert.SerializeObject(data, new JsonSerializerSettings() { ContractResolver = new CamelCasePropertyNamesContractResolver() });
                RestRequest request = CreateManageRequest(licenceKey, data, json);
                ExecuteManageRequest(licenceKey, client, json, request);
            }
            catch (Exception ex)
            {
                log.Warn(nameof(SendManageData), ex.Message);
            }
        }

        /// <summary>
        /// The null-argument checks sit outside the try, so they reach the caller. Any exception
        /// inside the loop abandons the whole batch.
        /// </summary>
        public static void SendBatchManageData(Configuration config, List<string> userList, IStatisticsManager statisticsManager,  IRestClient client = null)
        {
            ThrowIf.Argument.IsNull(config, nameof(config));
            ThrowIf.Argument.IsNull(userList, nameof(userList));
            ThrowIf.Argument.IsNull(statisticsManager, nameof(statisticsManager));

            try
            {
                List<ManageAPIData> data = new List<ManageAPIData>(userList.Count);

                foreach (string user in userList)
                {
                    var stats = statisticsManager.GetUserStatistics(config, user);
                    // Statistics are loaded for the user before the snapshot reads them.
                    stats.Load(user);

                    var userData = GetManageStats(config, stats);
                    if (userData != null)
                    {
                        data.Add(userData);
                    }
                }

                // No request is made when no user produced a snapshot.
                if (data.Count > 0)
                {
                    SendManageData(data, config.LicenseKey, client);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex, nameof(SendBatchManageData), ex.Message);
            }
        }

        /// <summary>
        /// The exit code is cast to ResultStatus. Any value outside the four listed cases maps to
        /// MigrationState.None.
        /// </summary>
        public static MigrationState MapResultToStatus(IUserStatistics statistics, int exitCode)
        {
            switch ((ResultStatus)exitCode)
            {
                case ResultStatus.Errors: return MigrationState.Failed;
                case ResultStatus.Succeeded: return MigrationState.Success;
                case ResultStatus.Stopped: return MigrationState.Stopped;
                case ResultStatus.Warning: return MigrationState.Warning;
                default: return MigrationState.None;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The license key is UTF-8 encoded, then base64 encoded into the authorization header; for
        /// example, "abc" becomes "YWJj". The empty resource means the request targets the client's
        /// base URL.
        /// </summary>
        private static RestRequest CreateManageRequest(string licenseKey, List<ManageAPIData> list, string json)
        {
            string base64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(licenseKey));
            RestRequest request = new RestRequest(string.Empty, Method.Post);
            request.AddParameter(Constants.MANAGE_BODY, json, ParameterType.RequestBody);
            request.AddHeader(Constants.MANAGE_AUTHORIZATION, base64);
            return request;
        }

        private static void ExecuteManageRequest(string licenseKey, IRestClient client, string json, RestRequest request)
        {
            // A new Thread is foreground by default, so the process does not exit until this send
            // finishes.
            Thread thread = new Thread(new ThreadStart(() =>
            {
                if (client == null)
                {
                    lock (_lockRestClientObject)
                    {
                        // The second check inside the lock keeps two threads from both creating a
                        // client for the same captured variable.
                        if (client == null)
                        {
                            client = RestClientFactory.CreateRestClient(Constants.MANAGE_URL);
                        }
                    }
                }

                // Each request waits up to 10 seconds.
                request.Timeout = TimeSpan.FromMilliseconds(10000);
                request.AddUserAgentHeader();

                try
                {
                    log.Debug("Sending manage data.");
                    var response = _executer.Execute(() => client.Execute(request), nameof(ExecuteManageRequest));
                    log.Debug("Response: {0}, {1}", response.StatusCode, json);
                }
                catch (Exception ex)
                {
                    // Send failures are logged only at Debug level and never surface to the
                    // caller.
                    log.Debug(nameof(ExecuteManageRequest), ex.Message);
                }
            }));

            thread.Start();
        }

        private static void ValidateInput(Configuration config, IUserStatistics stats)
        {
            if (config == null)
            {
                throw new Exception("Invalid operation configuration.");
            }

            if (stats == null)
            {
                throw new Exception("Invalid user statistics.");
            }
        }

        private static void ValidateInput(List<ManageAPIData> data, string licenceKey)
        {
            if (data == null)
            {
                throw new Exception("Invalid user statistics.");
            }

            if (string.IsNullOrEmpty(licenceKey))
            {
                throw new Exception("License key is mandatory.");
            }
        }
        #endregion

    }
}
