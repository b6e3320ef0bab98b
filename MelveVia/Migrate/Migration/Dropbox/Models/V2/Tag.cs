/*
 * Wraps a single '.tag' JSON string so other models can read tagged values the same way.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2;

public class Tag
{
	private string value;

	[Newtonsoft.Json.JsonPropertyAttribute(".tag")]
	public string Value
	{
		get
		{
			return this.value;
		}
		set
		{
			this.value = value;
		}
	}
}
