using System;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.SharePoint;

/// <summary>
/// Reads the <c>@odata.etag</c> annotation that Graph stores in an entity's additional data.
/// </summary>
public static class EtagHelper
{
    /// <summary>OData annotation surfaced on Graph entities as additional data keys.</summary>
    public const string ODataEtagPropertyName = "@odata.etag";

    /// <summary>
    /// Returns the <c>@odata.etag</c> additional-data value for a Graph entity,
    /// or <c>null</c> when the service did not surface one.
    /// </summary>
    public static string GetEtag(this Entity entity)
    {
        // A null entity is a caller error, while a missing annotation is a normal case that
        // returns null.
        if (entity == null)
        {
            throw new ArgumentNullException(nameof(entity));
        }

        if (entity.AdditionalData == null)
        {
            return null;
        }

        // A present but non-string value makes the cast throw an InvalidCastException rather than
        // return null.
        return entity.AdditionalData.TryGetValue(ODataEtagPropertyName, out var value)
            ? (string)value
            : null;
    }
}
