/*
 * Json.NET helpers: one deserializes into the type of a sample object, and one is a contract
 * resolver that limits serialization to properties declared on a single type.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Reflection;

namespace MelveVia.Migrate.Common
{
    public class JsonUtil
    {
        public JsonUtil()
        {
        }

        public static T JsonDeserialize<T>(string jsonResponse, T instance)
        {
            // The instance only fixes T, typically an anonymous type. It is not filled in; a newly
            // built object is returned.
            return JsonConvert.DeserializeAnonymousType(jsonResponse, instance);
        }

        public class TypedContractResolver<T> : DefaultContractResolver
        {
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                // DeclaringType is the class that declares the member. Inherited properties are
                // therefore skipped, and every property of a nested object of another type is
                // omitted.
                property.ShouldSerialize = (v) =>
                {
                    return property.DeclaringType == typeof(T);
                };
                return property;
            }
        }
    }
}
