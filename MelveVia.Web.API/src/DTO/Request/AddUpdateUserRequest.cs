/*
 * Request body for adding or updating a migration user. It carries export and import user types,
 * names, paths, an object reference and one switch per workload. Most free-text fields pass
 * through SystemTextJsonSanitizeConverter when serialized.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Json;
using System.Text.Json.Serialization;

namespace MelveVia.Web.API.DTO.Request;

public class AddUpdateUserRequest
{
	public int Id { get; set; }

	/// <summary>
	/// ExportType and ImportType are virtual, so a derived request type can override them.
	/// </summary>
	public virtual UserType ExportType { get; set; }

	public virtual UserType ImportType { get; set; }

	public bool Migrate { get; set; }

	public bool IsPriority { get; set; }

	/// <summary>
	/// Several of these strings default to an empty string, but a JSON null can still set them to
	/// null because they are declared nullable.
	/// </summary>
	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? InternalId { get; set; } = string.Empty;

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? ExportName { get; set; } = string.Empty;

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? Name { get; set; }

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? Description { get; set; }

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? ImportName { get; set; }

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? Password { get; set; } = string.Empty;

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? DocumentsPath { get; set; } = string.Empty;

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? DocumentsDestinationPath { get; set; } = string.Empty;

	[JsonConverter(typeof(SystemTextJsonSanitizeConverter))]
	public string? ArchivePath { get; set; } = string.Empty;

	/// <summary>
	/// These flags, from Mail through Channels, select which kinds of data are included for this
	/// user. Each is false when it is missing from the JSON.
	/// </summary>
	public bool Mail { get; set; }

	public bool Contacts { get; set; }

	public bool Tasks { get; set; }

	public bool Drive { get; set; }

	public bool Calendar { get; set; }

	public bool Sites { get; set; }

	public bool Notes { get; set; }

	public bool Channels { get; set; }

	/// <summary>
	/// ObjectRef has no sanitizing converter, unlike the other text fields, so its value is bound
	/// as received.
	/// </summary>
	public string? ObjectRef { get; set; } = string.Empty;

	/// <summary>
	/// The nullable bool lets an omitted value (null) be told apart from an explicit false.
	/// </summary>
	public bool? SendEmailOnComplete { get; set; }
}
