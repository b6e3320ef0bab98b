/*
 * Returns updated license information together with a message, which defaults to an empty string.
 */
namespace MelveVia.Web.API.DTO.Response;

public class LicenseUpdateResponse
{
    public LicenseInfoResponse LicenseInfo { get; set; }
    public string Message { get; set; } = string.Empty;
}
