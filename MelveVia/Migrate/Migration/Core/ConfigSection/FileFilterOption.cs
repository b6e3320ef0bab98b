/*
 * An Include or Exclude choice, written by System.Text.Json as its name.
 */
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Core.ConfigSection
{
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public enum FileFilterOption
	{
		Include,
		Exclude
	}
}
