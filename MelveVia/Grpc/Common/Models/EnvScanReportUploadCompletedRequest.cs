/*
 * Carries one report's identifier, upload state, signed URL and name, with no logic or
 * serialization attributes.
 */
using System;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Grpc.Common.Models
{
    public class EnvScanReportUploadCompletedRequest
    {
        public Guid Id { get; set; }

        public ScanReportUploadState State { get; set; }

        public string SignedUrl { get; set; }

        public string ReportName { get; set; }
    }
}
