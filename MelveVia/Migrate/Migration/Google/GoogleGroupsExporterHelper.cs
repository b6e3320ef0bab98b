/*
 * Reads groups from the Google export domain through one GoogleAdminService. That service is
 * created in the constructor from the configuration's export domain and admin name. Both lookups
 * delegate to it, log any failure and rethrow it, so callers see the original exception.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using NLog;

namespace MelveVia.Migrate.Migration.Google
{
    public class GoogleGroupsExporterHelper : BaseGroupExporterHelper
    {
        private GoogleAdminService _googleAdminService;
        private readonly ILogger _logger = NLog.LogManager.GetLogger("GoogleGroupsExporterHelper");

        public GoogleGroupsExporterHelper(Configuration configuration) : base(configuration)
        {
            _googleAdminService = GoogleAdminServiceFactory.GetAdminService(_configuration, _configuration.GoogleExportDomain, _configuration.GoogleExportAdminName, true);
        }

        public override InternalSystemGroup GetGroup(string groupId)
        {
            try
            {
                return _googleAdminService.GetGroup(groupId);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Getting group error");
                // A bare throw keeps the original stack trace after logging.
                throw;
            }
        }

        public override IEnumerable<InternalSystemGroup> GetGroups(CancellationToken? cancellationToken = null)
        {
            try
            {
                // The cancellation token is passed straight through. If the service returns a
                // lazily evaluated sequence, errors raised while the caller enumerates it occur
                // outside this try and are not logged here.
                return _googleAdminService.GetGroups("", null, false, cancellationToken);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Getting groups error");
                throw;
            }
        }
    }
};
