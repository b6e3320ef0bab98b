/*
 * Holds a report upload status shape and an upload request carrying a configuration id, report
 * name and file path.
 */
using System;

namespace MelveVia.Grpc.Common.Models
{
    public class UploadEnvScanReportStatus
    {
        public Guid Id { get; set; }
        /// <summary>
        /// Newtonsoft.Json writes State by name, such as "InProgress", not as a number.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public Enums.ScanReportUploadState State { get; set; }

        public string SignedUrl { get; set; }

        public string ReportName { get; set; }
    }

    public class UploadEnvironmentScanReportRequest {
        public Guid ConfigurationId { get; set; }
        public string ReportName { get; set; }

        public string FilePath { get; set; }
    }
}
