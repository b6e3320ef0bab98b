/*
 * Checks whether a configuration belongs, through its project, to the customer of the current user
 * read from the injected user-info provider. CheckUserResourceAccess takes the customer as an
 * argument instead.
 */
using Dapper;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// Checks the current user's access to data, for the user that the request's user-info provider
/// holds.
/// </summary>
public partial class AuthorizationRepositoryPostgre : RepositoryPostgreBase, IAuthorizationRepository
{
    private readonly IUserInfoProvider _userInfoProvider;

    public AuthorizationRepositoryPostgre(IConnectionFactory connectionFactory, IUserInfoProvider userInfoProvider)
        : base(connectionFactory)
    {
        // The provider is required, because every configuration check reads the current user from
        // it.
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public bool IsUserCanAccessToConfigurationData(Guid configurationId)
    {
        // The customer is read on each call, so the check follows whichever user the provider
        // holds at that moment.
        var customerId = _userInfoProvider.CurrentUser.CustomerId;
        using var connection = OpenConnection();
        // A configuration that is missing, or whose project has another customer, both give false.
        return connection.ExecuteScalar<bool>(@"
SELECT EXISTS (SELECT 1 FROM Configurations c JOIN Projects p ON p.Id = c.ProjectId WHERE c.Id = @configurationId AND p.CustomerId = @customerId)",
            new { configurationId, customerId });
    }
}
