/*
 * Deserializes a Box item into BoxFolder, BoxFile or BoxWebLink according to the JSON "type"
 * value; writing is not supported.
 */
using MelveVia.Migrate.Migration.Box.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace MelveVia.Migrate.Migration.Box;

public class BoxReadJsonConverter : JsonConverter
{
	public override bool CanConvert(Type objectType)
	{
		return objectType == typeof(BoxItem);
	}

	public override object ReadJson(
		JsonReader reader,
		Type objectType,
		object existingValue,
		JsonSerializer serializer)
	{
		var jo = JObject.Load(reader);

		// Any other type value yields a plain BoxItem, which is built without the supplied
		// serializer.
		return jo["type"].Value<string>() switch
		{
			"folder" => jo.ToObject<BoxFolder>(serializer),
			"file" => jo.ToObject<BoxFile>(serializer),
			"web_link" => jo.ToObject<BoxWebLink>(serializer),
			_ => jo.ToObject<BoxItem>(),
		};
	}

	/// <summary>
	/// Returning false makes Json.NET serialize normally instead of calling WriteJson.
	/// </summary>
	public override bool CanWrite => false;

	public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
	{
		throw new NotSupportedException();
	}
}
