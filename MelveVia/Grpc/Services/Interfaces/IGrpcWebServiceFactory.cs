/*
 * Contract for a factory that creates a gRPC web service.
 */
namespace MelveVia.Grpc.Services.Interfaces;

public interface IGrpcWebServiceFactory
{
    IGrpcWebService BuildGrpcWebService();
}
