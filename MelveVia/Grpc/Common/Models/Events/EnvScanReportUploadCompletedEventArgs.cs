/*
 * Maps one report's id, upload state, signed URL and name to camelCase JSON keys for
 * Newtonsoft.Json.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace MelveVia.Grpc.Common.Models.Events
{
    public class EnvScanReportUploadCompletedEventArgs 
    {
        [JsonProperty("id")]
        public Guid Id { get; set; }
        /// <summary>
        /// State is written and read as its name, such as "Failed", not as its number.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public ScanReportUploadState State { get; set; }

        [JsonProperty("signedUrl")]
        public string SignedUrl { get; set; }
        [JsonProperty("reportName")]
        public string ReportName { get; set; }
    }
}
