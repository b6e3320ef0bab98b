using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;

/// <summary>
/// Provides SharePoint user group management for resolving user groups.
/// </summary>
public interface ISharePointUserGroupManager
{
    /// <summary>
    /// Lookup for user groups that are SharePoint site groups.
    /// </summary>
    Dictionary<string, int> UsersGroups { get; }
    
    /// <summary>
    /// Gets the site collection admins.
    /// Use SiteCollectionAdmins.ContainsKey(user.login) to determine if the user is a site admin.
    /// </summary>
    /// <value>
    /// The site collection admins.
    /// </value>
    Dictionary<string, int> SiteCollectionAdmins { get; }
    
    /// <summary>
    /// Users the ensure.
    /// </summary>
    /// <param name="login">The login.</param>
    /// <param name="peoplePicker">The people picker input.</param>
    /// <returns>Resolved people picker based on the login.</returns>
    bool TryGetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker);

    /// <summary>
    /// Tries to get the user group details.
    /// </summary>
    /// <param name="userGroupIdEmail">The user group identifier email.</param>
    /// <param name="scope">The scope.</param>
    /// <param name="userGroupDetailed">Output of user group details.</param>
    /// <param name="isPeoplePickerRequired">Represent option user group to process should resolve user compulsorily.</param>
    /// <returns>True value on retrieve user group from scope including. PeoplePicker, SiteGroup and SiteCollectionAdmins</returns>
    bool TryGetAddUserGroup(string userGroupIdEmail, string scope, out UserGroupDetailed userGroupDetailed, bool isPeoplePickerRequired = true);

    /// <summary>
    /// Clears this instance.
    /// </summary>
    /// <param name="disposePeoplePicker">Request url failed to make connection and dispose object for new site.</param>
    void Clear(bool disposePeoplePicker = false);

    /// <summary>
    /// Sets up user group for specific site url.
    /// </summary>
    /// <param name="authenticateUrl">Represent the network credential based client context url.</param>
    void SetAuthenticateUrl(string authenticateUrl);
}
