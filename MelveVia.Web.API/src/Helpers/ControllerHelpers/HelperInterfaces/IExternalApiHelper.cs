/*
 * The external API surface: customers, running status, hosted platform setup, authentication, and
 * user insert and update. Every member is asynchronous.
 */
using MelveVia.Web.API.DTO.Request.External;
using MelveVia.Web.API.DTO.Response.External;
using MelveVia.Web.API.DTO.Request;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IExternalApiHelper
    {
        /// <summary>
        /// All members except AuthenticateAsync wrap their result in ExternalApiResponse, which
        /// comes with or without a type argument.
        /// </summary>
        Task<ExternalApiResponse<ExternalCustomer[]>> GetAllCustomersAsync();
        Task<ExternalApiResponse<string>> CreateCustomerAsync(ExternalCreateCustomerRequest request);

        Task<ExternalApiResponse<ExternalRunningStatusValue>> GetRunningStatusAsync();

        Task<ExternalApiResponse> CreateAvailableHostedPlatformsAsync(ExternalCreateAvailableHostedPlatformsRequest request);

        /// <summary>
        /// Takes the caller's IP address and user agent along with the request; here userAgent is
        /// declared non-nullable, unlike in IAuthHelper.Authenticate.
        /// </summary>
        Task<ExternalAuthenticateResponse> AuthenticateAsync(ExternalAuthenticateRequest request, string ipAddress, string userAgent);

        Task<ExternalApiResponse<bool>> InsertUserAsync(AddUpdateAdminUserRequest request);
        Task<ExternalApiResponse<bool>> UpdateUserAsync(AddUpdateAdminUserRequest request);
    }
}
