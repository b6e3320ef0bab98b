/*
 * Plain data holder for a nullable job type, a relay state, a domain, a correlation id and a
 * numeric tenant id, with no logic.
 */
namespace MelveVia.Migrate.Migration.Core.MaaS.Models;

public class MigrationCompletedTrackingMetadata
{
	/// <summary>
	/// Nullable, so a job type that was never set stays null rather than taking any enum value.
	/// </summary>
	private MigrationJobType? _jobType;
	private string _relayState;
	private string _domain;
	private string _correlationId;
	/// <summary>
	/// Stays 0 unless a caller assigns it.
	/// </summary>
	private long _tenantId;
	
	#region Constructors
	public MigrationCompletedTrackingMetadata()
	{
	}
	#endregion
	
	public MigrationJobType? JobType { get => _jobType; set => _jobType = value; }
	public string RelayState { get => _relayState; set => _relayState = value; }
	public string Domain { get => _domain; set => _domain = value; }
	public string CorrelationId { get => _correlationId; set => _correlationId = value; }
	public long TenantId { get => _tenantId; set => _tenantId = value; }
}
