/*
 * Upload states; an unassigned field defaults to InProgress, the zero value.
 */
namespace MelveVia.Grpc.Common.Models.Enums;

public enum LargeFileUploadState
{
    InProgress,
    Success,
    Failed
}
