using MelveVia.Web.API.Attributes;

namespace MelveVia.Web.API.DTO.Request;

/// <summary>
///     Class represents request model to list configurations.
/// </summary>
public class GetScanReportInfoRequest
{
    /// <summary>
    ///     Configuration Id.
    /// </summary>
    [AuthorizationMap(ParameterMap.ConfigurationId)]
    public Guid ConfigurationId { get; set; }

    /// <summary>
    /// The null-forgiving initializer only silences nullable warnings. If the client omits the
    /// path, the property stays null.
    /// </summary>
    public string ReportPath { get; set; } = null!;
}
