
/*
 * An external customer record with an id, name and email, each starting as an empty string.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalCustomer
	{
		public string Id { get; set; } = string.Empty;
		public string Name { get; set; } = string.Empty;

		public string Email { get; set; } = string.Empty;
	}
}
