/*
 * Report generation outcomes; an unassigned field defaults to Completed, the zero value.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum GenerateReportState
    {
        Completed,
        Failure,
        FailureBigSize
    }
}
