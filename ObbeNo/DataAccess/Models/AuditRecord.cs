namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A row of the audit list: the audit entry with its customer's name and its user's e-mail.
/// </summary>
public class AuditRecord
{
    public int AuditId { get; set; }

    public string? Customer { get; set; }

    public string? UserEmail { get; set; }

    public DateTime Date { get; set; }

    public AuditType AuditType { get; set; }

    public string? Message { get; set; }

    public string? IpAddress { get; set; }

    public string? UserAgent { get; set; }
}
