/*
 * This enum is marked Obsolete, so any use of it is flagged at build time. Each member carries
 * display text.
 */
using System;
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.GoogleDrive
{
    [Obsolete]
    public enum DriveReportingUserSelection
    {
        [Description("Explicit List")]
        Explicit,
        [Description("Folder Editors")]
        Editors,
        [Description("Entire Domain")]
        Domain
    }
}
