/*
 * Lists the platforms an environment scan report can cover, each with a fixed integer. The first
 * twelve members also carry a Description display label. The names after them reuse those
 * integers, so several spellings parse to one value.
 */
using System.ComponentModel;

namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum EnvironmentScanReportType
    {
        [Description("Undefined")] Undefined = 0,
        [Description("Google Workspace")] GoogleApps = 1,
        [Description("File System")] FileSystem = 2,
        [Description("Box")] Box = 3,
        [Description("Dropbox")] Dropbox = 4,
        [Description("SharePoint")] SharePoint = 5,
        [Description("Office 365")] Office365 = 6,
        [Description("Microsoft Exchange")] Exchange = 7,
        [Description("IMAP")] Imap = 8,
        /// <summary>
        /// Values 9, 13 and 14 have no member, though casting them still gives an unnamed value.
        /// </summary>
        [Description("Zimbra")] Zimbra = 10,
        [Description("PST Archive")] Pst = 12,
        [Description("Hosted Exchange")] HostedExchange = 15,

        // Values that callers name and that had no member of their own.
        Notes = 11,
        GroupWise = 16,
        Other = 17,
        MigrateTask = 18,
        UserDomains = 19,
        ExportUserProfile = 20,

        // Other spellings that callers use for the values above.
        GoogleDrive = GoogleApps,
        GOOGLE_DRIVE = GoogleApps,
        GoogleWorkspace = GoogleApps,
        FILESYSTEM = FileSystem,
        File = FileSystem,
        LocalFiles = FileSystem,
        SharePointOnPremises = SharePoint,
        OnPremiseSharepoint = SharePoint,
        OneDrive = Office365,
        SharepointOneDrive = Office365,
        SharePointOnline = Office365,
        /// <summary>
        /// Differs from SharePoint only in case, yet maps to Office365 (6) rather than 5.
        /// </summary>
        Sharepoint = Office365,
        IMAP = Imap,
        pst = Pst,
        PST = Pst,
        HOSTED_EXCHANGE = HostedExchange,
        NotesReport = Notes,
        GroupwiseReport = GroupWise,
    }
}
