/*
 * Returns a single polling interval as an integer, zero by default.
 */
namespace MelveVia.Web.API.DTO.Response
{
    public class GetPollingIntervalResponse
    {
        public int PollingInterval { get; set; }
    }
}
