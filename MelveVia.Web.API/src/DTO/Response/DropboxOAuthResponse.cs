/*
 * Returns a Dropbox authorization URL together with a key; both start as empty strings.
 */
namespace MelveVia.Web.API.DTO.Response
{
	public class DropboxOAuthResponse
	{
		public string DropBoxAuthUrl { get; set; } = string.Empty;
		public string Key { get; set; } = string.Empty;
	}
}
