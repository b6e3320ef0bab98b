/*
 * Wraps batch configuration settings with their metadata; Settings starts as a new instance.
 */
using MelveVia.Web.API.DTO.ConfigurationSettings;

namespace MelveVia.Web.API.DTO.Response
{
	public class GetBatchConfigSettingsResponse
	{
		public BatchConfigSettingsWithMetadataDto Settings { get; set; } = new();
	}
}
