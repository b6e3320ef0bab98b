/*
 * Which side a connection test targets; an unassigned field defaults to Source.
 */
namespace MelveVia.Grpc.Common.Models.Enums
{
    public enum TestConnnectionType
    {
        Source,
        Destination
    }
}
