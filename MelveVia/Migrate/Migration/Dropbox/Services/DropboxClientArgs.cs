/*
 * Carries a user id, an optional Dropbox PathRoot and an admin flag, and renders them as JSON in
 * ToString.
 */
using MelveVia.Migrate.Common;
using Dropbox.Api.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Services;

public class DropboxClientArgs
{
	private string userId;
	private PathRoot pathRoot;
	private bool asAdmin;

	public DropboxClientArgs(string adminUserId, bool asAdmin = false)
	{
		// Only the constructor checks the id, and the UserId setter accepts any value afterwards.
		// PathRoot stays null until it is assigned.
		ThrowIf.Argument.IsNull(adminUserId, "adminUserId");
		this.UserId = adminUserId;
		this.AsAdmin = asAdmin;
	}

	public string UserId
	{
		get
		{
			return this.userId;
		}
		set
		{
			this.userId = value;
		}
	}

	public global::Dropbox.Api.Common.PathRoot PathRoot
	{
		get
		{
			return this.pathRoot;
		}
		set
		{
			this.pathRoot = value;
		}
	}

	public bool AsAdmin
	{
		get
		{
			return this.asAdmin;
		}
		set
		{
			this.asAdmin = value;
		}
	}

	public override string ToString()
	{
		// Ignoring nulls drops an unset PathRoot from the output. Ignoring reference loops makes
		// the serializer skip self-referencing members of the SDK PathRoot object instead of
		// throwing.
		JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
		{
			NullValueHandling = NullValueHandling.Ignore,
			ReferenceLoopHandling = ReferenceLoopHandling.Ignore
		};
		return JsonConvert.SerializeObject(this, jsonSerializerSettings);
	}
}
