using System.Linq;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Database;
using MelveVia.Grpc.Common.Models;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

/// <summary>
/// Helper methods for working with <see cref="InternalSharePointItem" /> in cloud.
/// </summary>
public static class InternalSharePointItemExportHelper
{
    /// <summary>
    /// Gets the <see cref="InternalSharePointItem" /> instance from cache by item path.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="path">The path of item.</param>
    /// <returns></returns>
    public static InternalSharePointItem GetByPath(Configuration configuration, string importName, string path)
    {
        return GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // The path is matched using the collation given by the constraint's
                    // CollatingSequence.
                    Name = StringDecoder.GetString(556613229),
                    Value = path,
                    CollatingSequence = StringDecoder.GetString(556613242)
                }
            ]
        );
    }

    /// <summary>
    /// Gets the <see cref="InternalSharePointItem" /> instance from cache by List id.
    /// </summary>
    /// <param name="configuration">The configuration containing cache connection and other settings.</param>
    /// <param name="importName">The name of the import.</param>
    /// <param name="id">List id.</param>
    /// <returns></returns>
    public static InternalSharePointItem
        GetByItemByUniqueId(Configuration configuration, string importName, string id)
    {
        return GetItemByConstraints(configuration, importName,
            [
                new DbConstraint
                {
                    // Same lookup as GetByPath, keyed on the id field instead of the path.
                    Name = StringDecoder.GetString(556610598),
                    Value = id,
                    CollatingSequence = StringDecoder.GetString(556613242)
                }
            ]
        );
    }

    private static InternalSharePointItem GetItemByConstraints(Configuration configuration, string importName,
        System.Collections.Generic.List<DbConstraint> constraints)
    {
        // Only the first record matching all constraints is returned; null comes back when the
        // query yields nothing or a null sequence.
        var result = DbAccessFactory.Create(configuration, typeof(InternalSharePointItem), importName)
            .GetObjectsDeferred<InternalSharePointItem>(constraints);
        return result?.FirstOrDefault();
    }
}
