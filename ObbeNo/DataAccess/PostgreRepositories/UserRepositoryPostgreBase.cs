using Microsoft.EntityFrameworkCore;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;
using ObbeNo.DataAccess.Repositories.Interfaces;

namespace ObbeNo.DataAccess.PostgreRepositories;

/// <summary>
/// The user queries, over the Identity tables of <see cref="AppDbContext"/>; the two subclasses
/// differ only in where their context comes from.
/// </summary>
public abstract class UserRepositoryPostgreBase : IUserRepository
{
    protected abstract T Query<T>(Func<AppDbContext, T> query);

    public UserEntry? GetUser(Guid id)
    {
        // Tracked: the web API hands the user on to the Identity user manager, which updates it.
        return Query(context => context.Users.FirstOrDefault(u => u.Id == id));
    }

    public UserEntry? GetUserByUsername(string username)
    {
        ArgumentNullException.ThrowIfNull(username);
        var normalized = username.ToUpperInvariant();
        return Query(context => context.Users.FirstOrDefault(u => u.NormalizedUserName == normalized));
    }

    public List<UserEntry> GetAll()
    {
        return Query(context => context.Users.AsNoTracking().OrderBy(u => u.UserName).ToList());
    }

    public List<UserEntry> GetAll(Guid customerId, UserRole role)
    {
        var roleNames = Enum.GetValues<UserRole>().Where(r => r >= role).Select(r => r.ToString()).ToList();
        return Query(context => context.Users.AsNoTracking()
            .Where(u => u.CustomerId == customerId)
            .Where(u => context.UserRoles.Any(ur => ur.UserId == u.Id
                && context.Roles.Any(r => r.Id == ur.RoleId && roleNames.Contains(r.Name))))
            .OrderBy(u => u.UserName)
            .ToList());
    }
}
