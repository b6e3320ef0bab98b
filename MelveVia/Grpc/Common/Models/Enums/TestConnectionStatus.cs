/*
 * Connection test states; an unassigned field defaults to Success, the zero value.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum TestConnectionStatus
    {
        Success,
        Failed,
        InProgress,
        Warning
    }
}
