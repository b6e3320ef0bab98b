/*
 * Supplies the initial data for a batch items view: batch tags, whether an import from the source
 * is in progress, allowed actions, filter items, the saved column visibility preference, column
 * configuration and visible columns.
 */
using System.Collections.Generic;

namespace MelveVia.Web.API.DTO.Response
{
	public class GetBatchItemsInitDataResponse
	{
		public string BatchTags { get; set; } = string.Empty;
		public bool ImportItemsFromSourceInProgress { get; set; }
		public AllowedActionsDto AllowedActions { get; set; } = new();
		public BatchItemsFilterItemsDto Filter { get; set; } = new();
		public GetColumnsVisibilityPreferenceResponse ColumnsVisibilityPreference { get; set; } = new();
		/// <summary>
		/// The collection expression creates an empty nested dictionary, so callers can add entries
		/// without a null check.
		/// </summary>
		public Dictionary<string, Dictionary<string, bool>> ColumnsConfiguration { get; set; } = [];
		public Dictionary<string, bool> VisibleColumns { get; set; } = [];
	}
}
