/*
 * Body of a request that switches centralised logging on or off.
 */
namespace MelveVia.Web.API.DTO.Request;

public class EnableCentralisedLoggingApiRequest
{
  public bool Enabled { get; set; }
}
