namespace ObbeNo.DataAccess.Models;

/// <summary>
/// One audited request: who called which action, and the error when it failed.
/// </summary>
public class AuditEntry
{
    public int Id { get; set; }

    public Guid UserId { get; set; }

    public Guid? CustomerId { get; set; }

    public DateTime Date { get; set; }

    public AuditType AuditType { get; set; }

    public string? Controller { get; set; }

    public string? Action { get; set; }

    public string? ActionParameters { get; set; }

    /// <summary>
    /// The serialized audit message shown in the audit list.
    /// </summary>
    public string? Message { get; set; }

    public string? IpAddress { get; set; }

    public string? UserAgent { get; set; }

    public string? ErrorMessage { get; set; }

    public string? ErrorCallstack { get; set; }

    public string? AdditionalInfo { get; set; }
}
