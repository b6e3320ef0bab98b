/*
 * Summarizes one project's connections, its archived and incomplete flags, and its license usage.
 */
namespace MelveVia.Web.API.DTO.Response;

public class ProjectConnectionsSummaryDto
{
    public string ProjectId { get; set; } = string.Empty;
    public string ProjectName { get; set; } = string.Empty;
    public List<ConnectionPairDto> Connections { get; set; } = [];
    public bool IsArchived { get; set; }
    public bool IsIncomplete { get; set; }
    /// <summary>
    /// Both license counts are nullable, so they can be absent rather than zero.
    /// </summary>
    public int? UsedLicenses { get; set; }
    public int? TotalLicenses { get; set; }
}
