/*
 * Builds audit entries stamped with the current user's id, customer, client address and agent and
 * the UTC time, and inserts each one through the audit repository as soon as it is built. Actions
 * are stored as OK entries carrying the controller, action and action parameters. Errors are
 * stored as ERROR entries carrying the exception's message, stack trace and inner message. The
 * overloads only adapt their arguments and forward to these two paths. Both paths go through
 * CreateEntry, so the user's data is read at the moment of the call.
 */
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Localization;

namespace ObbeNo.Domain.Audit;

/// <summary>
/// Writes audit entries for the current user (user, customer, client address and agent).
/// </summary>
public class AuditManager : IAuditManager
{
    private readonly IAuditRepository _auditRepository;
    private readonly IUserInfoProvider _userInfoProvider;

    public AuditManager(IAuditRepository auditRepository, IUserInfoProvider userInfoProvider)
    {
        _auditRepository = auditRepository ?? throw new ArgumentNullException(nameof(auditRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public void AuditAction(AuditMessage message, string controller, string action, string actionParameters)
    {
        ArgumentNullException.ThrowIfNull(message);

        var entry = CreateEntry(AuditType.OK, message);
        entry.Controller = controller;
        entry.Action = action;
        entry.ActionParameters = actionParameters;
        _auditRepository.Insert(entry);
    }

    public void AuditAction(AuditMessage message, string action, string actionParameters)
    {
        // This overload is for actions without a controller, whose entries keep Controller null.
        AuditAction(message, null, action, actionParameters);
    }

    public void AuditError(AuditMessage message, Exception exception)
    {
        ArgumentNullException.ThrowIfNull(message);

        var entry = CreateEntry(AuditType.ERROR, message);
        // A null exception is accepted: the three error fields then stay null and the entry still
        // records the message.
        entry.ErrorMessage = exception?.Message;
        entry.ErrorCallstack = exception?.StackTrace;
        entry.AdditionalInfo = exception?.InnerException?.Message;
        _auditRepository.Insert(entry);
    }

    public void AuditError(string messageKey, Exception exception)
    {
        AuditError(AuditMessage.Create(messageKey), exception);
    }

    private AuditEntry CreateEntry(AuditType auditType, AuditMessage message)
    {
        var user = _userInfoProvider.CurrentUser;
        // An empty Guid customer id is stored as null, so users with no customer leave the column
        // empty.
        return new AuditEntry
        {
            UserId = user.UserId,
            CustomerId = user.CustomerId == Guid.Empty ? null : user.CustomerId,
            Date = DateTime.UtcNow,
            AuditType = auditType,
            Message = message.Serialize(),
            IpAddress = user.UserContext.IpAddress,
            UserAgent = user.UserContext.UserAgent
        };
    }
}
