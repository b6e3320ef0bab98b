/*
 * Dropbox OAuth: GenerateOAuth turns a create request into a response, and SaveOauth takes a save
 * request and returns nothing.
 */
using MelveVia.Web.API.DTO.Response;
using MelveVia.Web.API.DTO.Request;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IDropboxConnectionHelper
    {
        DropboxOAuthResponse GenerateOAuth(DropboxOAuthCreateRequest request);
        void SaveOauth(DropboxOAuthSaveRequest request);
    }
}
