namespace MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// No explicit values, so reordering the members renumbers them.
/// </summary>
public enum AppMetadataType
{
    WebAPI,
    ServiceAPI,
    // The keys under which the portal and the services register and ask for the two secrets:
    // the portal's own (management server) and the migration service's (process server).
    WebApi = WebAPI,
    Jwt = WebAPI,
    ManagementServer = WebAPI,
    ServiceApi = ServiceAPI,
    ServiceSecret = ServiceAPI,
    ProcessServer = ServiceAPI,
    Auth = ServiceAPI,
    ObbeNoToken = ServiceAPI,
}
