using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    /// <summary>
    /// The gaps (9, 11, 13, 14) are intentional numbers; keep existing values when adding members.
    /// </summary>
    public enum EnvironmentScanReportType
    {
        /// <summary>
        /// The Description text is the display name, separate from the member name, so GoogleApps
        /// shows as Google Workspace.
        /// </summary>
        [Description("Undefined")] Undefined = 0,
        [Description("Google Workspace")] GoogleApps = 1,
        [Description("File System")] FileSystem = 2,
        [Description("Box")] Box = 3,
        [Description("Dropbox")] Dropbox = 4,
        [Description("SharePoint")] SharePoint = 5,
        [Description("Office 365")] Office365 = 6,
        [Description("Microsoft Exchange")] Exchange = 7,
        [Description("IMAP")] Imap = 8,
        [Description("Zimbra")] Zimbra = 10,
        [Description("PST Archive")] Pst = 12,
        [Description("Hosted Exchange")] HostedExchange = 15,
    }
}
