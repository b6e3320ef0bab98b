/*
 * One earlier environment scan file, given by its name, location and file date.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class EnvironmentScanHistoryItemDto
	{
		public string Name { get; set; }
		public string Location { get; set; }
		public DateTime FileDate { get; set; }
	}
}
