using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IAuthorizationRepository
{
    /// <summary>
    /// Whether the customer's user (named by <paramref name="userClaimsName"/>, who must belong to
    /// the customer) may reach the project, the batch and the other resources a request names:
    /// each one that is given must belong to the customer. <paramref name="authorizationCheckType"/>
    /// names the check the action asks for (the web API's AuthorizationCheckType).
    /// </summary>
    Task<bool> CheckUserResourceAccess(Guid? customerId, Guid? projectId, Guid? configurationId, string userClaimsName, Enum authorizationCheckType,
        ResourceAccessIds? resourceIds = null);
}
