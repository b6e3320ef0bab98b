/*
 * Reports whether a configuration upgrade succeeded, the reason if it failed, and the total number
 * of configurations upgraded.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalUpgradeResult
	{
		public bool UpgradeSuccessful { get; set; }
		public string? UpgradeFailureReason { get; set; }
		public int TotalConfigsUpgrades { get; set; }
	}
}
