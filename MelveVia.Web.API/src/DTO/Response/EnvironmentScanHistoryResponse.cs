/*
 * Lists earlier environment scan files in a list that starts empty rather than null.
 */
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO.Response
{
	public class EnvironmentScanHistoryResponse
	{
		public List<EnvironmentScanHistoryItemDto> PreviousItems { get; set; } = [];
	}
}
