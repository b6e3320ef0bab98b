using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.ConfigurationModels.Connections;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps ConnectionDetailsDummyPlatformModel to DummyConnectionSettingsDto.
///     Used for deserializing Dummy connection configuration JSON to API DTO format.
/// </summary>
public class DummyPlatformDetailsToDtoMapper : IMappingService<ConnectionDetailsDummyPlatformModel, DummyConnectionSettingsDto>
{
    /// <summary>
    ///     Maps ConnectionDetailsDummyPlatformModel to DummyConnectionSettingsDto.
    ///     Used for converting Domain configuration model to API DTO format.
    /// </summary>
    /// <param name="source">Source ConnectionDetailsDummyPlatformModel</param>
    /// <returns>Mapped DummyConnectionSettingsDto</returns>
    public DummyConnectionSettingsDto Map(ConnectionDetailsDummyPlatformModel source)
    {
        // The stored connection model is not read and an empty DTO is always returned. Fields
        // added to the model will not reach clients until they are copied here.
        return new DummyConnectionSettingsDto();
    }
}
