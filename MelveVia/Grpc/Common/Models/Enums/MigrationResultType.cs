/*
 * Result outcomes; an unassigned field defaults to Success, the zero value.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum MigrationResultType
    {
        Success,
        Warning,
        Failure
    }
}
