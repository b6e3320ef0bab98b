/*
 * Request base that adds an application name to the user context.
 */
namespace MelveVia.Grpc.Common.Models
{
    public class BaseServiceRequest : UserContext
    {
        public BaseServiceRequest()
        {

        }

        public string ApplicationName { get; set; }
    }
}
