namespace ObbeNo.DataAccess.Models;

/// <summary>
/// Whether an audited request succeeded or failed.
/// </summary>
public enum AuditType
{
    OK,
    ERROR
}
