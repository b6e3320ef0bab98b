/*
 * Contract for an HTML file-scan report built from one row per scanned user plus a summary of the
 * aggregated analysis data.
 */
using MelveVia.Grpc.Common.Models;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Report
{
    public interface IHtmlFileReportWriter
    {
        void WriteSingleUserFileReportRow(ScanProcessUserContextBase userContext);
        void WriteFileReportSummary(FileReportDataBase analysisData, DateTime datetime, List<string> reportNames, BaseScanEnvironmentOptions options = null);
    }
}
