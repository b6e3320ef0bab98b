/*
 * Readiness scans per configuration, extending IMigrationReadinessEventResolver: state with
 * optional tests, start, stop, the result as a file, and a check for another running scan.
 */
using System;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models;
using Microsoft.AspNetCore.Mvc;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IMigrationReadinessHelper : IMigrationReadinessEventResolver
{
    MigrationReadinessScanState GetState(Guid configId, bool includeTests);
    void StartScan(Guid configId);
    void StopScan(Guid configId);
    FileStreamResult GetResult(Guid configId);
    bool IsOtherScanRunning(Guid configId);
}
