/*
 * Adds a generic envelope with a typed Value to the external API response, and static factories
 * that build success or failure envelopes in typed or untyped form.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalApiResponse<T> : ExternalApiResponse
	{
		public T? Value { get; set; }
	}

	public static class ExternalApiResponses
	{
		/// <summary>
		/// Sets Success both on the envelope and inside Status so the two flags agree; Message
		/// stays null on success.
		/// </summary>
		public static ExternalApiResponse<T> Ok<T>(T value)
			=> new ExternalApiResponse<T>
			{
				Status = new ExternalStatusResponse { Success = true, Message = null },
				Value = value,
				Success = true
			};

		/// <summary>
		/// Value is left at default, which is null for reference types and zero-like for value
		/// types, so callers read the reason from Status.Message.
		/// </summary>
		public static ExternalApiResponse<T> Fail<T>(string message)
			=> new ExternalApiResponse<T>
			{
				Status = new ExternalStatusResponse { Success = false, Message = message },
				Value = default,
				Success = false
			};

		public static ExternalApiResponse Ok()
			=> new ExternalApiResponse
			{
				Status = new ExternalStatusResponse { Success = true, Message = null },
				Success = true
			};

		public static ExternalApiResponse Fail(string message)
			=> new ExternalApiResponse
			{
				Status = new ExternalStatusResponse { Success = false, Message = message },
				Success = false
			};
	}
}
