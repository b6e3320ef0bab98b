/*
 * A Json.NET converter that writes DebugLevel values as text and reads them back by parsing the
 * token's text.
 */
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Common
{
    public class JsonTraceLevelConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return typeof(DebugLevel) == objectType;
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            DebugLevel result;
            // Parsing is case-sensitive and also accepts numeric text. On failure, TryParse leaves
            // result at default(DebugLevel), the member whose underlying value is zero, and no
            // error is raised.
            Enum.TryParse(reader.Value.ToString(), out result);

            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // Enum ToString gives the member name, or the number for a value with no defined name.
            writer.WriteValue(value.ToString());
        }
    }
}
