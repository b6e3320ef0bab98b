namespace MelveVia.Grpc.Common.Models.Enums;

/// <summary>
/// No explicit values, so reordering the members renumbers them.
/// </summary>
public enum AppMetadataType
{
    WebAPI,
    ServiceAPI,
}
