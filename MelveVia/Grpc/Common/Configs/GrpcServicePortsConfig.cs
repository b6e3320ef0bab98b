/*
 * Default ports for the four port-bearing service types; GrpcServiceConfig reads these through
 * IOptions and picks one by service type.
 */
namespace MelveVia.Grpc.Common.Configs
{
    public class GrpcServicePortsConfig
    {
        public GrpcServicePortsConfig()
        {

        }

        public int PrimaryServicePort { get; set; } = 30061;
        public int SecondaryServicePort { get; set; } = 30062;
        public int ResultsLogsServicePort { get; set; } = 30063;
        public int ServiceControllerPort { get; set; } = 30064;
    }
}
