/*
 * Describes the outcome of an external authentication: a flag, an optional message, and optional
 * user details with an access token and its ExpiresIn value.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalAuthResponse
	{
		public string UserName { get; set; } = string.Empty;
		public string Email { get; set; } = string.Empty;
		public string AccessToken { get; set; } = string.Empty;
		public int ExpiresIn { get; set; } 
	}

	public class ExternalAuthenticateResponse
	{
		public bool IsAuthenticated { get; set; }
		public string? Message { get; set; }
		public ExternalAuthResponse? AuthResult { get; set; }
	}
}
