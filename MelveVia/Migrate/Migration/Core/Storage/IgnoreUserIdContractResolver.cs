/*
 * A Json.NET contract resolver that builds each property as usual, then marks ignored the one
 * property whose serialized name matches a fixed name, so that property is skipped in both
 * serialization and deserialization.
 */
using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    public class IgnoreUserIdContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(
            MemberInfo member, MemberSerialization memberSerialization)
        {
            JsonProperty property = base.CreateProperty(member, memberSerialization);
            if (StringCipher.Decipher("+CVqW7zHf1fSXIK6YsAijQ==") == property.PropertyName)
            {
                property.Ignored = true;
            }

            return property;
        }
    }
}
