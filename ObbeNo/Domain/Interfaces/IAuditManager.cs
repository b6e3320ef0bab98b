using ObbeNo.Domain.Localization;

namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Writes the audit log: what the current user did, and what failed.
/// </summary>
public interface IAuditManager
{
    void AuditAction(AuditMessage message, string controller, string action, string actionParameters);

    /// <summary>
    /// Audits an action that no controller filter describes, such as a connection controller's
    /// own create and update.
    /// </summary>
    void AuditAction(AuditMessage message, string action, string actionParameters);

    void AuditError(AuditMessage message, Exception exception);

    void AuditError(string messageKey, Exception exception);
}
