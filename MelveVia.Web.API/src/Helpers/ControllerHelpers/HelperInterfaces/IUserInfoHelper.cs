/*
 * Declares an asynchronous lookup with no parameters that returns a UserInfoResponse.
 */
using MelveVia.Web.API.DTO.Response;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;

public interface IUserInfoHelper
{
    Task<UserInfoResponse> GetUserInfo();
}
