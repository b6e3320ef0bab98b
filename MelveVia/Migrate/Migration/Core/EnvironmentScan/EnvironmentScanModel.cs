/*
 * Snapshot of an environment scan: options and file and mail reports as untyped objects, scanner
 * state, report type, start and end times, progress text, source options and licensing flags.
 */
using System;
using System.Collections.Generic;
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan;

public class EnvironmentScanModel
{
    /// <summary>
    /// These three are typed as object, so readers must cast them to the concrete type for the
    /// report.
    /// </summary>
    public object Options { get; set; }
    public object FileReport { get; set; }
    public object MailReport { get; set; }
    public EnvironmentScannerStatus State { get; set; }
    public EnvironmentScanReportType ReportType { get; set; }
    public DateTime? Start { get; set; }
    public DateTime? End { get; set; }
    public bool OtherScanInProgress { get; set; }
    public string ProgressState { get; set; }
    public List<ScanSourceOption> ScanSourceOptions { get; set; }
        
    public bool IsTrial { get; set; }
    public bool HasLicense { get; set; }

}
