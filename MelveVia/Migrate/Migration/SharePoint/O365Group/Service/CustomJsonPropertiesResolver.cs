/*
 * A Newtonsoft contract resolver that stops chosen properties from being written. Property names
 * listed at construction are matched case-insensitively, and each matching property gets a
 * ShouldSerialize that always returns false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

public class CustomJsonPropertiesResolver : DefaultContractResolver
{
    private readonly HashSet<string> _propNamesToIgnore;

    public CustomJsonPropertiesResolver(IEnumerable<string> propNamesToIgnore)
    {
        // Duplicate names in the input collapse into one entry here.
        _propNamesToIgnore = new HashSet<string>(propNamesToIgnore);
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var property = base.CreateProperty(member, memberSerialization);

        // Compares against the JSON property name, not the member name. For example, ignoring "id"
        // also drops a property named "Id". Reading JSON is not affected, since ShouldSerialize
        // applies only when writing.
        if (_propNamesToIgnore.Any(_ => string.Compare(_, property.PropertyName, StringComparison.InvariantCultureIgnoreCase) == 0))
            property.ShouldSerialize = _ => false;

        return property;
    }
}
