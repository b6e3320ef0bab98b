/*
 * Treats Pending, Retry and Processing scanner statuses as in progress; any other status counts as
 * not in progress.
 */
using MelveVia.Grpc.Common.Models.Enums;

namespace MelveVia.Migrate.Common.Extensions;

public static class EnvironmentScannerStatusExtensions
{
    public static bool IsInProgress(this EnvironmentScannerStatus status)
    {
        return status is EnvironmentScannerStatus.Pending or
            EnvironmentScannerStatus.Retry or
            EnvironmentScannerStatus.Processing;
    }
}
