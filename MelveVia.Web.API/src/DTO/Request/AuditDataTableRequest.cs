/*
 * Filters for the audit data table, added on top of the paging parameters inherited from
 * BaseDataTableParameters. Only CustomerId carries an authorization mapping.
 */
using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

public class AuditDataTableRequest : BaseDataTableParameters
{
	[AuthorizationMap(ParameterMap.CustomerId)]
	public Guid? CustomerId { get; set; }

	/// <summary>
	/// UserId and IpAddress are nullable, so leaving them out leaves those filters unset.
	/// </summary>
	public Guid? UserId { get; set; }

	public string? IpAddress { get; set; }

	public DateTime DateFrom { get; set; }

	public DateTime DateTo { get; set; }

	public int AuditTypeId { get; set; }
}
