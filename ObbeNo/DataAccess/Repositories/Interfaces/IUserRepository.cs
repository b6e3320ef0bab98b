using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;

namespace ObbeNo.DataAccess.Repositories.Interfaces;

public interface IUserRepository
{
    UserEntry? GetUser(Guid id);

    /// <summary>
    /// Finds a user by user name, ignoring case.
    /// </summary>
    UserEntry? GetUserByUsername(string username);

    List<UserEntry> GetAll();

    /// <summary>
    /// The users of one customer whose role is <paramref name="role"/> or a less privileged one.
    /// </summary>
    List<UserEntry> GetAll(Guid customerId, UserRole role);
}
