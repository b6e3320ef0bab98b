using MelveVia.Migrate.Common.Mappers;
using MelveVia.Web.API.DTO.Connections;
using ObbeNo.Domain.Connections.ParameterModels;

namespace MelveVia.Web.API.Mappers;

/// <summary>
///     Maps DummyConnectionSettingsDto to DummySettingsParams.
///     Used for passing Dummy connection configuration to jobs.
/// </summary>
public class DummyConnectionSettingsToParamsMapper
    : IMappingService<DummyConnectionSettingsDto, DummySettingsParams>
{
    /// <summary>
    ///     Maps DummyConnectionSettingsDto to DummySettingsParams.
    ///     Used for passing Dummy connection configuration to jobs.
    /// </summary>
    /// <param name="source">Source DummyConnectionSettingsDto</param>
    /// <returns>Mapped DummySettingsParams</returns>
    public DummySettingsParams Map(DummyConnectionSettingsDto source)
    {
        // The source is ignored and a new empty parameter object is always returned. Settings
        // added to the DTO later will not reach the job unless they are mapped here.
        return new DummySettingsParams();
    }
}
