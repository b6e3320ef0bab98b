/*
 * Json.NET contract resolver that keeps every property the default resolver builds but turns
 * serialization off for body and content members. These are BodyPreview, Body and UniqueBody on
 * the concrete mail message type, MimeContent on ItemAttachment, Body on InternalAppointment, and
 * Body and Subject on InternalNote. Matching uses each property's declaring type together with its
 * name.
 */
using System.Reflection;
using Microsoft.Graph.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace MelveVia.Migrate.Migration.Core
{
    public class ExcludeContentContractResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);

            // MailMessageFactory.GetConcreteType supplies the type compared here, so this check
            // follows whatever message class that factory returns.
            if (property.DeclaringType == MailMessageFactory.GetConcreteType())
            {
                string propName = property.PropertyName;
                if (propName == "BodyPreview" || propName == "Body" || propName == "UniqueBody")
                {
                    // The property stays in the contract, but ShouldSerialize returning false
                    // drops it from output. Returning early skips the remaining checks.
                    property.ShouldSerialize = x => { return false; };
                    return property;
                }

            }

            if (property.DeclaringType == typeof(ItemAttachment) &&
                property.PropertyName == "MimeContent")
            {
                property.ShouldSerialize = x => { return false; };
                return property;
            }

            if (property.DeclaringType == typeof(InternalAppointment) &&
                property.PropertyName == "Body")
            {
                property.ShouldSerialize = x => { return false; };
                return property;
            }

            if (property.DeclaringType == typeof(InternalNote))
            {
                if (property.PropertyName == "Body" ||
                    property.PropertyName == "Subject")
                {
                    property.ShouldSerialize = x => { return false; };
                }
            }

            return property;
        }
    }
}
