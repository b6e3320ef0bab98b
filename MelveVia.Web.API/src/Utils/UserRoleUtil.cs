using MelveVia.Migrate.Common;
using Microsoft.AspNetCore.Identity;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;

namespace MelveVia.Web.API.Utils;

public static class UserRoleUtil
{
    /// <summary>
    /// Resolves a role identifier to the corresponding <see cref="UserRole"/> enum representation of the role name. Returns null if <paramref name="roleId"/> is none.
    /// </summary>
    /// <param name="roleManager">The role manager service used to retrieve the role by its identifier and extract role info.</param>
    /// <param name="roleId">The unique identifier of the role to convert.</param>
    /// <returns>A <see cref="UserRole"/> enum value representing the role's name, or <see langword="null"/> if the input is null</returns>
    public static async Task<UserRole?> GetRoleEnum(
        RoleManager<IdentityRole<Guid>> roleManager,
        Guid? roleId)
    {
        ThrowIf.Argument.IsNull(roleManager);
        // A null id returns null without touching the role store.
        if (!roleId.HasValue)
        {
            return null;
        }

        // An unknown id yields a null role, which falls through to a null result rather than an
        // error.
        IdentityRole<Guid>? role = await roleManager.FindByIdAsync(roleId.Value.ToString());
            
        // Enum.TryParse is case-sensitive here and also accepts numeric strings, so a role named
        // "1" maps to the enum value 1.
        return !string.IsNullOrEmpty(role?.Name) && Enum.TryParse<UserRole>(role.Name, out var parsedRole) 
            ? parsedRole 
            : null;
    }
        
    /// <summary>
    /// Converts a role name string to a <see cref="UserRole"/> enum value.
    /// </summary>
    /// <param name="roleName">The role name to parse.</param>
    /// <returns>A <see cref="UserRole"/> value if the string is valid; otherwise, <c>null</c>.</returns>
    public static UserRole? ParseRoleName(string roleName)
    {
        // Same case-sensitive rules as GetRoleEnum; null, empty or unmatched names give null.
        return !string.IsNullOrEmpty(roleName) && Enum.TryParse<UserRole>(roleName, out var role) 
            ? role 
            : null;
    }
}
