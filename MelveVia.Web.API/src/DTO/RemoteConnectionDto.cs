/*
 * Describes one remote connection as sent in API responses: machine name, uptime text, running
 * task and worker counts, status, version and any pending operation. The two enum properties are
 * written as their names rather than as numbers.
 */
using System.Text.Json.Serialization;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Web.API.DTO;

public class RemoteConnectionDto
{
	public string MachineName { get; set; } = string.Empty;

	public DateTime LastMigrationStartTimeUtc { get; set; }

	public string Uptime { get; set; } = string.Empty;

	public int NumberOfRunningTasks { get; set; }

	public int ActiveProcessWorkers { get; set; }

	/// <summary>
	/// JsonStringEnumConverter makes System.Text.Json write and read the enum by member name, so
	/// clients see a word rather than its numeric value.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public SecondaryServiceStatus Status { get; set; }
	
	public string Version { get; set; } = string.Empty;
	
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public PendingOperation PendingOperation { get; set; }
}
