/*
 * Admin user management: listing users, details by string id, insert, update and lock-state
 * change.
 */
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using ObbeNo.Common.User;
using System.Threading.Tasks;

namespace MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces
{
    public interface IAdminUserHelper
    {
        Task<AdminUsersDataTableResponse> GetUsers();
        /// <summary>
        /// Update, insert and ChangeStateUser report their outcome as a bool. isFlamingoSharedUser
        /// defaults to false, and userRole defaults to null when it is omitted.
        /// </summary>
        Task<bool> UpdateUser(AddUpdateAdminUserRequest request, bool isFlamingoSharedUser = false, UserRole? userRole = null);
        Task<bool> InsertUser(AddUpdateAdminUserRequest request, bool isFlamingoSharedUser = false, UserRole? userRole = null);
        Task<bool> ChangeStateUser(UserLockUnlockRequest request, bool isFlamingoSharedUser = false);
        Task<DetailedUserAdminResponse> GetUserDetails(string id);
    }
}
