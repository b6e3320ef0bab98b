namespace MelveVia.Web.API.DTO.Connections;

/// <summary>
/// The settings of one platform's connections, as the requests and answers of its connection
/// controller carry them.
/// </summary>
public interface IConnectionSettingsDto
{
}
