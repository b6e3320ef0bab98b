/*
 * Returns the cloud logging URL after a centralised logging change.
 */
namespace MelveVia.Grpc.Common.Models;

public class EnableCentralisedLoggingResponse
{
    public string CloudLoggingUrl { get; set; }
}
