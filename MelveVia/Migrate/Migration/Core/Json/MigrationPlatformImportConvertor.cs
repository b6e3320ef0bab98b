/*
 * A Newtonsoft.Json converter for MigrationPlatformImport. Values are written as enum names
 * through the "g" format. On reading, any text that Enum.TryParse accepts is parsed back, and
 * everything else turns into Office365.
 */
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.Core.Json
{
    public class MigrationPlatformImportConvertor : JsonConverter
    {
        public MigrationPlatformImportConvertor()
        {
        }

        /// <summary>
        /// A null value writes nothing. A value of any other type throws JsonWriterException.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            if (value != null)
            {
                if (!CanConvert(value.GetType()))
                {
                    throw new JsonWriterException($"Unexpected type when converting {nameof(MigrationPlatformImport)}: {value.GetType()}");
                }

                writer.WriteValue(((MigrationPlatformImport)value).ToString("g"));
            }
        }

        /// <summary>
        /// Enum.TryParse also accepts numeric strings such as "7", even if no member has that
        /// value. A null or unknown token, such as "abc", gives Office365.
        /// </summary>
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (Enum.TryParse(reader.Value?.ToString(), out MigrationPlatformImport platform))
            {
                return platform;
            }

            return MigrationPlatformImport.Office365;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(MigrationPlatformImport).IsAssignableFrom(objectType);
        }
    }
}
