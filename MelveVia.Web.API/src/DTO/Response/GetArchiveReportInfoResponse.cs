/*
 * Locates an archive report file by name and path and links it to its configuration id and archive
 * id.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class GetArchiveReportInfoResponse
	{
		public string FileName { get; set; } = string.Empty;
		public string FilePath { get; set; } = string.Empty;
		public Guid ConfigurationId { get; set; }
		public int ArchiveId { get; set; }
	}
}
