/*
 * Returns an uploaded file's name and relative path, both empty by default.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class FileUploadResponse
	{
		public string FileName { get; set; } = string.Empty;
		public string RelativePath { get; set; } = string.Empty;
	}
}
