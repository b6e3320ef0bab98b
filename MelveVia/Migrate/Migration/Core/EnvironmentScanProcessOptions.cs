using System;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Settings for one environment scan run, covering scope, threading, output and which report to
    /// produce.
    /// </summary>
    public class EnvironmentScanProcessOptions
    {
        public Guid CustomerId { get; set; }
        public Guid ConfigurationId { get; set; }

        /// <summary>
        /// If not null and not empty, will scan only this item
        /// </summary>
        public ItemToScan ItemToScan { get; set; }
        /// <summary>
        /// Defaults to one thread, so the scan runs sequentially unless this is raised.
        /// </summary>
        public int MaxThreads { get; set; } = 1;
        public string OutputFolderPath { get; set; }

        /// <summary>
        /// Will go and scan file permissions at item level
        /// </summary>
        public bool ReportOnFilePermissions { get; set; } = false;

        /// <summary>
        /// User groups, Users, Container. This is bound to what type of report we are running.
        /// </summary>
        public ScanSourceOption ScanSourceOption { get; set; }

        /// <summary>
        /// Selects the report being produced, which also decides the meaning of ScanSourceOption.
        /// </summary>
        public EnvironmentScanReportType ReportType { get; set; }

        /// <summary>
        /// Should we retry failed users?
        /// </summary>
        public bool RetryFailedUsers { get; set; } = false;

        public bool ShowAdditionalInformation { get; set; } = false;
    }
}
