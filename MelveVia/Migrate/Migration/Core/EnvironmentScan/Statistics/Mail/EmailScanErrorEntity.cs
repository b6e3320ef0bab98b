/*
 * Stores one mailbox scan error's message under its own id, tied to a user through the base class.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.Mail;

public class EmailScanErrorEntity : EnvironmentScanInternalBase
{
    public EmailScanErrorEntity() { }

    /// <summary>
    /// Passes userId to the base where the file entities pass a configuration id.
    /// </summary>
    public EmailScanErrorEntity(Configuration configuration, string id, string userId, IDbAccess? dbAccess = null)
        : base(configuration, userId, dbAccess)
    {
        this.Id = id;
    }

    public string Message { get; set; }
}
