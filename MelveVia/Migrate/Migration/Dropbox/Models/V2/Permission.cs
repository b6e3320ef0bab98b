/*
 * Maps one permission result: an allow flag plus action and reason objects, each read as a Tag
 * whose '.tag' value holds the text. Allow defaults to false when its key is missing, and Action
 * and Reason stay null.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2;

public class Permission
{
	private bool allow;
	private MelveVia.Migrate.Migration.Dropbox.Models.V2.Tag action;
	private MelveVia.Migrate.Migration.Dropbox.Models.V2.Tag reason;

	[Newtonsoft.Json.JsonPropertyAttribute("allow")]
	public bool Allow
	{
		get
		{
			return this.allow;
		}
		set
		{
			this.allow = value;
		}
	}

	[Newtonsoft.Json.JsonPropertyAttribute("action")]
	public MelveVia.Migrate.Migration.Dropbox.Models.V2.Tag Action
	{
		get
		{
			return this.action;
		}
		set
		{
			this.action = value;
		}
	}

	[Newtonsoft.Json.JsonPropertyAttribute("reason")]
	public MelveVia.Migrate.Migration.Dropbox.Models.V2.Tag Reason
	{
		get
		{
			return this.reason;
		}
		set
		{
			this.reason = value;
		}
	}
}
