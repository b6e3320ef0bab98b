/*
 * Holds eight settable string identifiers (sender, group, thread, message, parent message, tenant,
 * thread type and correlation vector), with no validation or behaviour.
 */
namespace MelveVia.Migrate.Migration.SharePoint
{
    public class TeamsContextHeader
    {
        public string SenderId { get; set; }
        public string AadGroupId { get; set; }
        public string ThreadId { get; set; }
        public string MessageId { get; set; }
        public string ParentMessageId { get; set; }
        public string TenantId { get; set; }
        public string ThreadType { get; set; }
        public string CorrelationVector { get; set; }
    }
}
