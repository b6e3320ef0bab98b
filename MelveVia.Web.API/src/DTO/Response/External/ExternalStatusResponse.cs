/*
 * Defines the untyped external API envelope: a top-level Success flag plus a Status object,
 * created on construction, that holds its own flag and an optional message.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalStatusResponse
	{
		public bool Success { get; set; }
		public string? Message { get; set; }
	}

	public class ExternalApiResponse
	{
		public ExternalStatusResponse Status { get; set; } = new();
		public bool Success { get; set; }
	}
}
