/*
 * Checks a proposed connection name against the stored connections of the current user's customer,
 * limited to one side (source or destination). Both dependencies are required when the class is
 * built. The customer id is read afresh on each call.
 */
using MelveVia.Migrate.Migration.Core;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.Domain.Connections.Helpers;

public class ConnectionNameValidator : IConnectionNameValidator
{
    private readonly IPlatformConnectionRepository _platformConnectionRepository;
    private readonly IUserInfoProvider _userInfoProvider;

    public ConnectionNameValidator(IPlatformConnectionRepository platformConnectionRepository, IUserInfoProvider userInfoProvider)
    {
        // Null dependencies are refused at construction, so later calls can use both without
        // checks.
        _platformConnectionRepository = platformConnectionRepository ?? throw new ArgumentNullException(nameof(platformConnectionRepository));
        _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
    }

    public bool ConnectionNameExistsForCustomerAndPlatformType(string connectionName, PlatformConnectionType connectionType)
    {
        // The input name and every stored name are trimmed and compared ignoring case, so " Main "
        // matches a stored "main". A null input is treated as an empty string.
        var name = connectionName?.Trim() ?? string.Empty;
        return _platformConnectionRepository.GetByCustomerId(_userInfoProvider.CurrentUser.CustomerId)
            .Any(c => c.ConnectionType == connectionType && string.Equals(c.Name.Trim(), name, StringComparison.OrdinalIgnoreCase));
    }
}
