/*
 * Fans each schema operation out in parallel to every saver registered with Add. An exception from
 * any saver surfaces as an AggregateException from Parallel.ForEach. Add uses a plain List, so
 * registration must finish before these operations run.
 */
using System.Collections.Concurrent;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core;

public class HybridDbSchemaSaver : IDbSchemaSaver
{
    private readonly List<IDbSchemaSaver> _allSavers = new();
    
    public void Add(IDbSchemaSaver saver)
    {
        _allSavers.Add(saver);
    }
    
    public void RemoveCacheFiles()
    {
        Parallel.ForEach(_allSavers, c => c.RemoveCacheFiles()); 
    }
    
    public void RemoveDatabase(bool forceRemoteDbRemove)
    {
        Parallel.ForEach(_allSavers, c => c.RemoveDatabase(forceRemoteDbRemove)); 
    }

    public void CreateDatabase()
    {
        Parallel.ForEach(_allSavers, c => c.CreateDatabase());
    }

    public bool DatabaseExists()
    {
        return TryEnsureAllDbStoresPredicate(c => c.DatabaseExists());
    }

    public bool TestConnection()
    {
        return TryEnsureAllDbStoresPredicate(c => c.TestConnection());
    }

    /// <summary>
    /// Runs the predicate on every saver, with no early exit, and counts failures safely across
    /// threads. For example, with three savers where one returns false, faults becomes 1 and the
    /// result is false. With no savers the result is true.
    /// </summary>
    private bool TryEnsureAllDbStoresPredicate(Predicate<IDbSchemaSaver> predicate)
    {
        var faults = 0;
        Parallel.ForEach(_allSavers, saver =>
        {
            var success = predicate(saver);
            Interlocked.Add(ref faults, success ? 0 : 1);
        });
        
        return faults == 0;
    }
}
