/*
 * Shared base for the calendar and contacts exporters. It holds the configuration, user settings,
 * statistics and monitor. Requests go through a helper that a subclass must set with
 * InitWebRequestHelper before any Execute call. Subclasses supply credentials through Username and
 * Password and read JSON replies with ParseResponse.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using NLog;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public abstract class OracleCommunicationsBaseExporter
    {
        private static Logger Logger = LogManager.GetLogger("Export.Oracle.Communications");
        private IOracleCommunicationsWebRequestHelper _oracleCommunicationsWebRequestHelper;

        protected UserConfiguration _userConfiguration;
        protected IUserStatistics _userStatistics;
        protected Core.Interfaces.IImportMonitor _monitor;

        protected Core.Configuration _configuration;

        protected abstract string Username { get; }
        protected abstract string Password { get; }

        protected OracleCommunicationsBaseExporter(Core.Configuration configuration, UserConfiguration userConfiguration, IUserStatistics statistics, Core.Interfaces.IImportMonitor monitor)
        {
            _configuration = configuration;
            _userStatistics = statistics;
            _userConfiguration = userConfiguration;
            _monitor = monitor;
        }

        public void InitWebRequestHelper(IOracleCommunicationsWebRequestHelper requestHelper)
        {
            _oracleCommunicationsWebRequestHelper = requestHelper;
        }

        /// <summary>
        /// The import name serves as the user identity; it is null when no user configuration was
        /// given.
        /// </summary>
        protected string UserId { get => _userConfiguration?.ImportName; }
        protected string UserEmail
        {
            // The export address is built from the export name and the export domain.
            get => EmailAddressUtil.GetEmail(_userConfiguration?.ExportName, _configuration?.ExportDomain);
        }

        protected string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null)
        {
            return _oracleCommunicationsWebRequestHelper.Execute(actionInfo, url, method, contentType, payLoad);
        }

        protected string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null)
        {
            return _oracleCommunicationsWebRequestHelper.Execute(actionInfo, url, queryStringParams, method, contentType, payLoad);
        }

        protected T ParseResponse<T>(string response)
        {
            // A reply must be longer than four characters and start with the fixed four-character
            // prefix; null, empty or unprefixed replies throw. The prefix is cut off before
            // Newtonsoft.Json deserializes the rest.
            if (response?.Length <= 4 || response?.Substring(0, 4) != ")]}'")
            {
                throw new OracleCommunicationExporterException("Could not parse: " + response);
            }

            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(response.Substring(4));
        }
    }
}
