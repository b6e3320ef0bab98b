/*
 * Returns an ApplicationInfoResponse describing the running application.
 */
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IApplicationHelper
    {
        ApplicationInfoResponse GetApplicationInfoModel();
    }
}
