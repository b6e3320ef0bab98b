using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Language;
using MelveVia.Migrate.Common.Migration;

internal sealed partial class CacheRegistry
{
    /// <summary>
    /// Builds a Response for the given region while holding the lock on the object returned by the
    /// session's _regionManager(), so selecting the region and the reads that follow run under one
    /// lock.
    /// </summary>
    private Response Fetch(int region)
    {
        if (session == null)
        {
            throw new InvalidOperationException();
        }

        lock (session._regionManager())
        {
            session._regionManager()._select_region(region, 0);

            Response dbService = new Response();
            dbService._regionBinaryLocation(session._regionBinaryLocation());

            // A zero result exposes the session's current working region handler; any other value
            // isolates the region with the result of _dispose_Region_Safety instead.
            if (dbService._region_has_corruption() == 0) {
                dbService._expose_handle(session._currentWorkingRegionHandler());
            } else {
                dbService._isolate_region(_dispose_Region_Safety(session));
            }

            return dbService;
        }
    }
}
