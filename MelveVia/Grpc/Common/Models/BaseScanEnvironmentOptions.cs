using MelveVia.Grpc.Common.Models.Enums;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MelveVia.Grpc.Common.Models
{
    /// <summary>
    /// Marked properties are left out of JSON, so the receiver must set report type, output folder,
    /// items, trial flag and the computed mail and file flags itself.
    /// </summary>
    public class BaseScanEnvironmentOptions
    {
        public BaseScanEnvironmentOptions()
        {
            this.ItemsToScan = new List<ItemToScan>();
        }

        /// <summary>
        /// Overridden by derived classes to signify scan type.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public virtual EnvironmentScanReportType ReportType { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string OutputFolderPath { get; set; }
        /// <summary>
        /// Both JSON libraries skip the ignored members, so either serializer gives the same
        /// payload.
        /// </summary>
        public EnvironmentScanType ScanType { get; set; }

        /// <summary>
        ///  Maximum Active directory threads when scanning multiple users
        /// </summary>
        public int MaxThreads { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public List<ItemToScan> ItemsToScan { get; set; }
        /// <summary>
        /// ScanSourceOption.Both turns on both IsMailScan and IsFileScan.
        /// </summary>
        public ScanSourceOption ScanSourceOption { get; set; }
        public bool UseScanDataForEstimate { get; set; }
        public bool ReportOnFilePermissions { get; set; }

        /// <summary>
        /// Whether the scan should try to each failed user again, and ommit
        /// users scanned sucsessfully.
        /// </summary>
        public bool RetryFailedUsers { get; set; }

        /// <summary>
        /// Whether the scan should include additional columns for the selected
        /// services
        /// </summary>
        public bool ShowAdditionalInformation { get; set; }

        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsTrial { get; set; }

        /// <summary>
        /// Only Both or Email counts as a mail scan; any other value leaves this false.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsMailScan => (this.ScanSourceOption == ScanSourceOption.Both || this.ScanSourceOption == ScanSourceOption.Email);
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool IsFileScan => (this.ScanSourceOption == ScanSourceOption.Both || this.ScanSourceOption == ScanSourceOption.File);

        /// <summary>
        /// Whether the scan should only read from the output folder as its input folder
        /// </summary>
        public bool ImportMigrationItems { get; set; }

        /// <summary>
        /// No default list is created, so this may be null after construction or deserialization.
        /// </summary>
        public List<int> EntityTypesToScan { get; set; }

        /// <summary>
        /// Start datetime for filtering emails, defaults to 2000-01-01
        /// </summary>
        public DateTime EmailFromDateTime { get; set; } = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// End datetime for filtering emails, defaults to 2050-01-01
        /// </summary>
        public DateTime EmailToDateTime { get; set; } = new DateTime(2050, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Start datetime for filtering files, defaults to 2000-01-01
        /// </summary>
        public DateTime FilesFromDateTime { get; set; } = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// End datetime for filtering files, defaults to 2050-01-01
        /// </summary>
        public DateTime FilesToDateTime { get; set; } = new DateTime(2050, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public bool DomainLevelScan { get; set; }
    }
}
