/*
 * Stores a user's Google Vault matters in two places: central storage through
 * CentralisedObjectManager, and a local database through IDbAccess. Matters are written, read,
 * deleted and sent centrally, and read or deleted locally, with the same user-id and id equality
 * filters. A separate bulk insert caches objects of any type locally for a user.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Google.Vault;

public class GoogleVaultDbAccess : IGoogleVaultDbAccess
{
    private readonly Configuration _configuration;
    /// <summary>
    /// Created by GetDbAccess on the first local read or delete, then reused for every later call
    /// on this instance, whatever user id is passed then.
    /// </summary>
    private IDbAccess? _dbAccess;

    public GoogleVaultDbAccess(Configuration configuration)
    {
        ThrowIf.Argument.IsNull(configuration);

        _configuration = configuration;
    }

    public void SaveMatter(InternalMatter internalMatter)
    {
        ThrowIf.Argument.IsNull(internalMatter);
        CentralisedObjectManager<InternalMatter>.WriteObject(_configuration, internalMatter);
    }

    public IEnumerable<InternalMatter> GetMatters(string userId)
    {
        ThrowIf.Argument.IsEmpty(userId);
        return CentralisedObjectManager<InternalMatter>.GetObjectsFromCentralStorage(_configuration, GetFilterForRetrieve(userId), userId);
    }

    public void DeleteMatter(string id, string userId)
    {
        ThrowIf.Argument.IsEmpty(id);
        ThrowIf.Argument.IsEmpty(userId);
        CentralisedObjectManager<InternalMatter>.DeleteObjectsFromCentralStorage(_configuration, GetFilterForDelete(id, userId), userId);
    }

    public void SendMatters(string userId)
    {
        ThrowIf.Argument.IsEmpty(userId);
        // Only this one user's matters are sent; the id is wrapped in a single-item list.
        CentralisedObjectManager<InternalMatter>.SendObjectsToCentralStorage(_configuration, new List<string> { userId });
    }

    public IEnumerable<InternalMatter> GetMattersInLocalDb(string userId)
    {
        ThrowIf.Argument.IsEmpty(userId);
        // The filter matches on UserId alone, so all of this user's local matters come back.
        return GetDbAccess(userId).GetObjectsDeferred<InternalMatter>(GetFilterForRetrieve(userId));
    }

    public void DeleteMatterInLocalDb(string id, string userId)
    {
        ThrowIf.Argument.IsEmpty(id);
        ThrowIf.Argument.IsEmpty(userId);
        // Both Id and UserId must match, so the same id stored under another user is left alone.
        GetDbAccess(userId).Delete(GetFilterForDelete(id, userId));
    }

    public void BulkInsertObjectsInLocalDb<T>(string userId, List<T> objectsToCache)
    {
        ThrowIf.Argument.IsEmpty(userId);
        ThrowIf.Argument.IsEmpty(objectsToCache);
        // Each object is flattened with AsDictionary into the string-keyed dictionary form that
        // BulkInsert takes.
        var objectsAsDictionaryList = new List<Dictionary<string, object>>();
        foreach (var cachedObject in objectsToCache)
        {
            objectsAsDictionaryList.Add(cachedObject.AsDictionary());
        }
        // A new IDbAccess is created for type T on every call instead of reusing _dbAccess, which
        // is bound to InternalMatter.
        var dbAccess = DbAccessFactory.Create(_configuration, typeof(T), userId, true, false, false);
        dbAccess.BulkInsert(objectsAsDictionaryList);
    }

    private static List<DbConstraint> GetFilterForDelete(string id, string userId)
    {
        return
        [
            new DbConstraint
            {
                Name = "Id",
                Value = id,
                Operator = "="
            },
            new DbConstraint
            {
                Name = "UserId",
                Value = userId,
                Operator = "="
            }
        ];
    }

    private static List<DbConstraint> GetFilterForRetrieve(string userId)
    {
        return
        [
            new DbConstraint
            {
                Name = "UserId",
                Value = userId,
                Operator = "="
            }
        ];
    }

    private IDbAccess GetDbAccess(string userId)
    {
        return _dbAccess ??= DbAccessFactory.Create(_configuration, typeof(InternalMatter), userId);
    }
}
