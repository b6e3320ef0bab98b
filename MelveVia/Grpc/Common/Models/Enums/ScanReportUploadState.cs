/*
 * Three upload states; an unset State property reads as InProgress.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum ScanReportUploadState { InProgress, Success, Failed };
}
