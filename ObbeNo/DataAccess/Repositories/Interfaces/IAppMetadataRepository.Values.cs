using MelveVia.Grpc.Common.Models.Enums;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IAppMetadataRepository
{
    /// <summary>
    /// The stored value, or null when there is none.
    /// </summary>
    string? GetValue(AppMetadataType type);

    /// <summary>
    /// Stores the value unless one is stored already, and returns the one that is stored.
    /// </summary>
    string AddValue(AppMetadataType type, string value);
}
