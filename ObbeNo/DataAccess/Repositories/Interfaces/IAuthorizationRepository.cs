namespace ObbeNo.DataAccess.Repositories.Interfaces;

public partial interface IAuthorizationRepository
{
    /// <summary>
    /// Whether the batch belongs to a project of the current user's customer.
    /// </summary>
    bool IsUserCanAccessToConfigurationData(Guid configurationId);
}
