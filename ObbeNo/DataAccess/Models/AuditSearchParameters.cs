namespace ObbeNo.DataAccess.Models;

/// <summary>
/// The audit list's filter; a null value does not filter.
/// </summary>
public class AuditSearchParameters
{
    public AuditType? AuditType { get; set; }

    public Guid? CustomerId { get; set; }

    public Guid? UserId { get; set; }

    public DateTime? DateFrom { get; set; }

    public DateTime? DateTo { get; set; }

    public string? IpAddress { get; set; }
}
