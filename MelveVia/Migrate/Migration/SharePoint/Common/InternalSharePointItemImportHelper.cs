using System;
using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Helper methods for working with <see cref="InternalSharePointItemImport" /> in cloud.
/// </summary>
public static class InternalSharePointItemImportHelper
{
    private static readonly Logger Logger = LogManager.GetLogger(StringDecoder.GetString(556613191));

    /// <summary>
    /// Adds or updates the <see cref="InternalSharePointItemImport" /> instance in the cache.
    /// </summary>
    /// <param name="item"><see cref="InternalSharePointItemImport" /> instance to add.</param>
    public static void AddUpdateCache(InternalSharePointItemImport item)
    {
        // A null item is ignored; a non-null item is saved, with true passed to Save.
        item?.Save(true);
    }

    /// <summary>
    /// Gets the <see cref="InternalSharePointItemImport" /> instance from cache by item path
    /// and list unique id.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="listUniqueId">The unique identifier of the list.</param>
    /// <param name="path">The path of item.</param>
    /// <returns></returns>
    public static InternalSharePointItemImport GetByPath(Configuration configuration, string importName,
        Guid listUniqueId, string path)
    {
        // Both the path and the list id must match, each using the same collation.
        var constraints = new System.Collections.Generic.List<DbConstraint>
        {
            new()
            {
                Name = StringDecoder.GetString(556612773),
                Value = path,
                CollatingSequence = StringDecoder.GetString(556613242)
            },
            new()
            {
                Name = StringDecoder.GetString(556612784),
                Value = listUniqueId.ToString(),
                CollatingSequence = StringDecoder.GetString(556613242)
            }
        };
        return GetItemByConstraints(configuration, importName, constraints);
    }

    /// <summary>
    /// Gets the <see cref="InternalSharePointItemImport" /> instance from cache by id.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="id">SharePoint unique id of item.</param>
    /// <returns></returns>
    public static InternalSharePointItemImport GetBySharePointUniqueId(Configuration configuration, string importName,
        string id)
    {
        // A null or empty id returns null without touching the database.
        if (string.IsNullOrEmpty(id))
        {
            return null;
        }

        var item = new InternalSharePointItemImport(configuration, importName);

        // Load fills the freshly created item in place; when it reports failure, null is returned
        // instead of the partially built object.
        return DbAccessFactory.Create(configuration, typeof(InternalSharePointItemImport), importName)
            .Load(item, id) == false
            ? null
            : item;
    }

    /// <summary>
    /// Try to get the <see cref="InternalSharePointItemImport" /> instance from cache by item original location
    /// and list unique id.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="listUniqueId">The unique identifier.</param>
    /// <param name="document">The item document.</param>
    /// <param name="item">The item output parameter.</param>
    /// <returns></returns>
    public static bool TryGetFolderFileByOriginalLocationOrDocumentId(Configuration configuration, string importName,
        Guid listUniqueId, InternalDocument document, out InternalSharePointItemImport item)
    {
        // First looks up by the document's original location within the list; the document id is
        // tried only if that finds nothing.
        var result = GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // These constraints set no collating sequence, unlike the path lookups.
                    Name = StringDecoder.GetString(556612739),
                    Value = document.OriginalLocation
                },
                new DbConstraint
                {
                    Name = StringDecoder.GetString(556612784),
                    Value = listUniqueId.ToString()
                }
            ]
        );
        if (result != null)
        {
            item = result;
            return true;
        }

        item = GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // The document id is matched against the same field as the original location,
                    // so one column holds either kind of key.
                    Name = StringDecoder.GetString(556612739),
                    Value = document.Id
                },
                new DbConstraint
                {
                    Name = StringDecoder.GetString(556612784),
                    Value = listUniqueId.ToString()
                }
            ]
        );
        return item is not null;
    }

    /// <summary>
    /// Try to get the <see cref="InternalSharePointItemImport" /> instance from cache by item original location
    /// and list unique id.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="originalLocationOrId">Item original location or id.</param>
    /// <param name="listUniqueId">The unique identifier of the list.</param>
    /// <param name="item">The item output parameter.</param>
    /// <returns></returns>
    public static bool TryGetItemByOriginalLocationOrDocumentId(Configuration configuration, string importName,
        string originalLocationOrId, Guid listUniqueId, out InternalSharePointItemImport item)
    {
        var result = GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // One value is matched against the field that holds either an original
                    // location or an id, restricted to one list.
                    Name = StringDecoder.GetString(556612739),
                    Value = originalLocationOrId
                },
                new DbConstraint
                {
                    Name = StringDecoder.GetString(556612784),
                    Value = listUniqueId.ToString()
                }
            ]
        );
        item = result;
        return item is not null;
    }

    /// <summary>
    /// Try to get the <see cref="InternalSharePointItemImport" /> instance from cache by item original location
    /// and list unique id, limited to entries whose additional flag is false.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="originalLocationOrId">Item original location or id.</param>
    /// <param name="listUniqueId">The unique identifier of the list.</param>
    /// <param name="item">The item output parameter.</param>
    /// <returns></returns>
    public static bool TryGetExistingItemByOriginalLocationOrDocumentId(Configuration configuration,
        string importName, string originalLocationOrId, Guid listUniqueId, out InternalSharePointItemImport item)
    {
        var result = GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // The third constraint keeps only entries whose flag field is false.
                    Name = StringDecoder.GetString(556612739),
                    Value = originalLocationOrId
                },
                new DbConstraint
                {
                    Name = StringDecoder.GetString(556612784),
                    Value = listUniqueId.ToString()
                },
                new DbConstraint
                {
                    Name = StringDecoder.GetString(556612834),
                    Value = false
                }
            ]
        );
        item = result;
        return item is not null;
    }

    /// <summary>
    /// Try to get the <see cref="InternalSharePointItemImport" /> instance from cache by item original location.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="originalLocationOrId">Item original location or id.</param>
    /// <param name="item">The item output parameter.</param>
    /// <returns></returns>
    public static bool TryGetExistingItemByOriginalLocationOrDocumentId(Configuration configuration,
        string importName, string originalLocationOrId, out InternalSharePointItemImport item)
    {
        var result = GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // Without a list constraint, the first match from any list is returned.
                    Name = StringDecoder.GetString(556612739),
                    Value = originalLocationOrId
                }
            ]
        );

        item = result;
        return item is not null;
    }

    /// <summary>
    /// Returns the first record matching every constraint, or null when the query yields nothing.
    /// </summary>
    private static InternalSharePointItemImport GetItemByConstraints(Configuration configuration, string importName,
        System.Collections.Generic.List<DbConstraint> constraints)
    {
        var result = DbAccessFactory.Create(configuration, typeof(InternalSharePointItemImport), importName)
            .GetObjectsDeferred<InternalSharePointItemImport>(constraints);
        return result?.FirstOrDefault();
    }
}
