/*
 * Request to turn centralised logging on or off.
 */
namespace MelveVia.Grpc.Common.Models;

public class EnableCentralisedLoggingRequest : UserContext
{
    public bool Enabled { get; set; }
}
