namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// Settings for a connection to the test platform, which has none.
/// </summary>
public class DummyConnectionSettingsDto : IConnectionSettingsDto
{
}
