/*
 * Authentication: password login with the client IP and an optional user agent, and session setup
 * from an existing ClaimsPrincipal. Refresh tokens can be renewed, validated and revoked, and a
 * password reset needs both the new and the old password.
 */
using MelveVia.Web.API.DTO.Response;
using System.Security.Claims;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IAuthHelper
    {
        Task<AuthResponse> Authenticate(string username, string password, string ipAddress, string? userAgent);
        Task<AuthResponse> EstablishSession(ClaimsPrincipal principal);
        Task<AuthResponse> RefreshToken(string token);
        Task RevokeToken(string token);
        Task ResetPassword(string username, string newPassword, string oldPassword);
        Task<bool> ValidateRefreshToken(string token);
    }
}
