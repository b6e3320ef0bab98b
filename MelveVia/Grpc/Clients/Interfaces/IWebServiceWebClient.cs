/*
 * Declares one call that POSTs string content to a given endpoint.
 */
using System.Threading.Tasks;

namespace MelveVia.Grpc.Clients.Interfaces;

public interface IWebServiceWebClient
{
    Task MakePostRequest(string endPoint, string content);
}
