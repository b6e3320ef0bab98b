/*
 * User-context request that names one connection by its integer ConnectionId.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class ClearConnectionDropboxTokensRequest : UserContext
    {
        public ClearConnectionDropboxTokensRequest()
        {

        }

        public int ConnectionId { get; set; }
    }
}
