/*
 * Contract for a service with synchronous start and awaitable stop.
 */
using System.Threading.Tasks;

namespace MelveVia.Grpc.Services.Interfaces;

public interface IGrpcBaseService
{
    void Start();

    Task Stop();
}
