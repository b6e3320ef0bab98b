using System.Text.Json.Serialization;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Web.API.DTO.Response;

/// <summary>
/// Response object for archived statistics, containing migration item statistics and total migration stats.
/// </summary>
public class GetArchivedStatisticsResponse
{
	/// <summary>
	/// Enums go out as names rather than numbers, so renaming a member changes the JSON.
	/// </summary>
	[JsonConverter(typeof(JsonStringEnumConverter))]
	public MigrationPlatformExport SourcePlatform { get; set; }

	[JsonConverter(typeof(JsonStringEnumConverter))]
	public MigrationPlatformImport DestinationPlatform { get; set; }

	public TotalMigrationStatisticsDto TotalMigrationStatisticsArchive { get; set; } = new();
	public List<MigrationItemStatisticsDto> MigrationItemStatisticsArchive { get; set; } = [];
}
