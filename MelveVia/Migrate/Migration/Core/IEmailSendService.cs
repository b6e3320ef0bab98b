namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// Sends a finished MIME message through a platform's own mail service (Gmail for Google,
/// Exchange Web Services for Exchange), e.g. the sharing notices sent after a migration.
/// </summary>
public interface IEmailSendService
{
    void SendEmail(Configuration configuration, Chilkat.Email email);
}
