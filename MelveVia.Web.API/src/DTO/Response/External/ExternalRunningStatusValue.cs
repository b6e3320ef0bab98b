/*
 * Reports whether any migrations are running or scheduled and whether an environment scan is
 * running, with the last activity and next scheduled time given as strings.
 */
namespace MelveVia.Web.API.DTO.Response.External
{
	public class ExternalRunningStatusValue
	{
		public bool HasRunningMigrations { get; set; }
		public bool HasScheduledMigrations { get; set; }
		public bool HasRunningEnvironmentScan { get; set; }
		public string LastUserActivity { get; set; }
		public string NextScheduledTime { get; set; }
	}
}
