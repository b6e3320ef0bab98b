/*
 * Maps source user and group identifiers to SharePoint principals for one site. SetAuthenticateUrl
 * must run first: it loads site groups and site users into case-insensitive lookups, records the
 * highest principal id and unlocks GetAuthenticateUrl. People picker results are cached in a
 * SQLite-backed dictionary, while keys the service rejects are remembered in memory so they are
 * not requested again. Derived classes combine InternalId, GetPrincipalId and ResolveUserGroup to
 * build UserGroupDetailed entries.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Interfaces;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Helpers;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Interfaces;
using MelveVia.Migrate.Migration.SharePoint.Common.Models;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public abstract partial class SharePointUserGroupManager
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(SharePointUserGroupManager));
    protected static readonly Object UserGroup = new Object();
    protected string _authenticateUrl;
    protected readonly IConfigurationResolver ConfigurationResolver;
    /// <summary>
    /// Persisted per userId in a SQLite store named after this field. AddPeoplePicker inserts keys
    /// in lower case, and the first entry stored for a key is kept.
    /// </summary>
    private readonly SqliteBackedDictionary<PeoplePicker> _userGroupPeoplePicker;
    protected readonly SqliteBackedDictionary<UserGroupDetailed> UserGroupDetailed;
    protected readonly IOneDriveCsom OneDriveCsom;
    /// <summary>
    /// Holds the Key of each people picker entry dropped for having an empty EntityType. It is kept
    /// in memory only, and Clear never empties it.
    /// </summary>
    protected readonly HashSet<string> FailedResolvedUsers;
    protected readonly string DefaultUser;
    private bool _isAuthenticated;
    /// <summary>
    /// Seeded in SetAuthenticateUrl from the largest id in _usersGroups, then raised by one for
    /// each id handed out on the migration API path.
    /// </summary>
    private int _maxUserGroupPrincipalId;
    /// <summary>
    /// Keys are "LoginName@PrincipalType" for site groups and the plain email for site users.
    /// Values are SharePoint principal ids.
    /// </summary>
    private readonly Dictionary<string, int> _usersGroups = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Keys take the form ScopeSiteCollection + "@" + email. Only users whose IS_SITE_ADMIN field
    /// parses as true are added.
    /// </summary>
    private readonly Dictionary<string, int> _siteCollectionAdmins = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// userId must be non-empty because it selects the SQLite stores that back both cached
    /// dictionaries.
    /// </summary>
    protected SharePointUserGroupManager(IConfigurationResolver configurationResolver, IOneDriveCsom oneDriveCsom,
        string userId)
    {
        ThrowIf.Argument.IsNull(configurationResolver, nameof(configurationResolver));
        ThrowIf.Argument.IsNull(oneDriveCsom, nameof(oneDriveCsom));
        ThrowIf.Argument.IsEmpty(userId, nameof(userId));
        
        ConfigurationResolver = configurationResolver;
        OneDriveCsom = oneDriveCsom;
        // Stands in for an empty email in InternalId.
        DefaultUser = configurationResolver.AdminUserName;
        UserGroupDetailed =
            new SqliteBackedDictionary<UserGroupDetailed>(ConfigurationResolver.Configuration, userId, nameof(UserGroupDetailed), true);
         _userGroupPeoplePicker =
            new SqliteBackedDictionary<PeoplePicker>(ConfigurationResolver.Configuration, userId, nameof(_userGroupPeoplePicker), true);
        FailedResolvedUsers = [];
    }

    public Dictionary<string, int> UsersGroups => _usersGroups;

    public Dictionary<string, int> SiteCollectionAdmins => _siteCollectionAdmins;

    /// <summary>
    /// Always empties UserGroupDetailed, but empties the people picker cache only when asked. The
    /// site lookups, the failed-user set and the authenticated state are left as they are.
    /// </summary>
    public void Clear(bool clearPeoplePicker = false)
    {
        if (clearPeoplePicker)
        {
            _userGroupPeoplePicker?.Clear();
        }

        UserGroupDetailed?.Clear();
    }

    /// <summary>
    /// Groups are loaded before users, so a user whose email already exists as a key is skipped.
    /// Neither lookup is emptied first, so calling this for a second site merges both sites'
    /// entries.
    /// </summary>
    public void SetAuthenticateUrl(string authenticateUrl)
    {
        ThrowIf.Argument.IsEmpty(authenticateUrl, nameof(authenticateUrl));

        GetSharePointSiteGroups(authenticateUrl);

        GetSiteUsers(authenticateUrl);

        // For example, ids {3, 7, 12} give 12, and the first synthetic id becomes 13. With no
        // entries, DefaultIfEmpty makes the maximum 0, so the first id is 1.
        _maxUserGroupPrincipalId = _usersGroups.Select(x => x.Value).DefaultIfEmpty(0).Max();
        Logger.Trace("Max user group id: {MaxUserGroupPrincipalId}", _maxUserGroupPrincipalId);

        // Set only after both lookups ran, so GetAuthenticateUrl keeps throwing until this call
        // finishes; a failure inside the two lookups is logged and thrown, and never reaches this
        // point.
        _authenticateUrl = authenticateUrl;
        _isAuthenticated = true;
    }

    public bool TryGetPeoplePickerByLogin(string login, out PeoplePicker peoplePicker)
    {
        return GetPeoplePickerByLogin(login, out peoplePicker);
    }
    
    /// <summary>
    /// Discards the result, but still caches a successful lookup as a side effect.
    /// </summary>
    protected bool TryGetPeoplePickerByLogin(string login)
    {
        return GetPeoplePickerByLogin(login, out _);
    }

    /// <summary>
    /// A null or empty key is ignored. An existing key is not overwritten, so the first stored
    /// picker for a login wins.
    /// </summary>
    private void AddPeoplePicker(PeoplePicker peoplePicker)
    {
        var key = peoplePicker.Key?.ToLower();
        Logger.Trace("Adding people picker: {Key}", key);

        if (string.IsNullOrEmpty(key))
        {
            return;
        }

        if (!_userGroupPeoplePicker.ContainsKey(key))
        {
            _userGroupPeoplePicker.Add(key, peoplePicker);
            Logger.Trace("Added new user group people picker: {Key}", key);
        }

    }

    /// <summary>
    /// Throws until SetAuthenticateUrl has finished both lookups.
    /// </summary>
    protected string GetAuthenticateUrl()
    {
        if (!_isAuthenticated)
        {
            throw new Exception("Authenticate required port to obtaining user group for SharePoint." );
        }

        return _authenticateUrl;
    }

    /// <summary>
    /// Migration API callers get a synthetic id from an atomic increment, so concurrent callers
    /// never share one. Other callers get the site's EnsureUser result from _authenticateUrl, read
    /// directly without the authenticated check. A failure returns 0, which ResolveUserGroup treats
    /// as unresolved for site-collection scope.
    /// </summary>
    protected int GetPrincipalId(bool isSharePointMigrationApi, string sharePointUserId)
    {
        if (isSharePointMigrationApi)
        {
            return Interlocked.Increment(ref _maxUserGroupPrincipalId);
        }
        
        try
        {
            return OneDriveCsom.EnsureUser(_authenticateUrl,  sharePointUserId);
        }
        catch (Exception ex)
        {
            Logger.Error("Error resolving principal id for SharePoint user {SharePointUserId}, message: {ExceptionMessage}", sharePointUserId, ex.Message);
            return 0;
        }
    }

    /// <summary>
    /// An empty input becomes DefaultUser, and destination domain replacement is applied before
    /// splitting. Example: "a@b@c" splits at the last '@' into internal id "a@b@c", scope "c" and
    /// unique id "a@b". "team" with scope S gives internal id "team@S", keeps S, and returns "team"
    /// as the unique id.
    /// </summary>
    protected (string InternalId, string Scope, string UniqueId) InternalId(string userGroupIdEmail, string scope)
    {
        var resolvedEmail = ResolveDefaultEmailIfRequired(userGroupIdEmail);
        
        DomainReplacer.ReplaceDomainAddreses(ref resolvedEmail, DomainReplacementType.Destination,
            ConfigurationResolver.Configuration, null);

        string internalId;

        // get the provided email from sharepoint and replace the right-most '@' from email.
        var atIndex = resolvedEmail.LastIndexOf('@');
        if (atIndex != -1)
        {
            internalId = resolvedEmail;
            scope = resolvedEmail.Substring(atIndex + 1);
            resolvedEmail = resolvedEmail.Substring(0, atIndex);
        }
        else
        {
            internalId = $"{resolvedEmail}@{scope}";
        }
        
        return (internalId, scope, resolvedEmail);
    }
    
    /// <summary>
    /// The internal id uses displayName when email is empty. The Login format depends on scope:
    /// claim strings built from uniqueId for "o365" and Sp, a helper applied to userPrincipalName
    /// for Azure AD, and the display name for site collection. Any other scope throws.
    /// </summary>
    protected UserGroupDetailed ResolveUserGroup(string scope, string uniqueId, string email, string displayName,
        int principalId, string key, string userPrincipalName)
    {
        ThrowIf.Argument.IsNull(scope, nameof(scope));
        ThrowIf.Argument.IsNull(key, nameof(key));

        var internalId = $"{(string.IsNullOrEmpty(email) ? displayName : email)}@{scope}";

        var userGroup = new UserGroupDetailed
        {
            Email = email ?? string.Empty,
            PrincipalId = principalId.ToString(),
            DisplayName = displayName,
            InternalId = internalId,
            Scope = scope,
            UniqueId = uniqueId,
            Login = scope switch
            {
                "o365" => $"c:0o.c|federateddirectoryclaimprovider|{uniqueId}",
                SharePointLoginPrefix.Sp => $"c:0t.c|tenant|{uniqueId}",
                Constant.ScopeAzureAd => OneDriveHelper.SharePointOnlineUserId(userPrincipalName),
                ApiConstant.ScopeSiteCollection => displayName,
                _ => throw new Exception(scope + " Scope is not defined.")
            }
        };
        
        // && binds tighter than ||, so null is returned for an empty login, or for site-collection
        // scope with principal id 0.
        if (string.IsNullOrEmpty(userGroup.Login) ||
            ApiConstant.ScopeSiteCollection.Equals(scope) &&
            principalId == 0)
        {
            Logger.Trace("Couldn't resolve SharePoint user. Login: {UserLogin}, Key: {Key}, PrincipalId: {PrincipalId}.", userGroup.Login, key, principalId);
            return null;
        }

        return userGroup;
    }

    protected bool TryResolvePeoplePickerValueForEmail(string resolvedEmail, out PeoplePicker userGroupToProcess)
    {
        return GetPeoplePickerValueFromKey(resolvedEmail, out userGroupToProcess);
    }

    protected bool TryResolvePeoplePickerValueForEmail(string resolvedEmail)
    {
        return GetPeoplePickerValueFromKey(resolvedEmail, out _);
    }
    
    /// <summary>
    /// Lookup order is the cache first, then the failed set, then one people picker call for this
    /// single email. An empty response returns false without marking the email as failed, so a
    /// later call asks the service again. GetAuthenticateUrl makes this throw before
    /// SetAuthenticateUrl has completed.
    /// </summary>
    private bool GetPeoplePickerValueFromKey(string resolvedEmail, out PeoplePicker userGroupToProcess)
    {

        if (_userGroupPeoplePicker.TryGetValue(resolvedEmail, out var pp))
        {
            userGroupToProcess = pp;
            return true;
        }

        if (FailedResolvedUsers.Contains(resolvedEmail))
        {
            userGroupToProcess = null;
            return false;
        }
        
        var _value = OneDriveCsom.ResolvePeoplePickerValueForEmail(GetAuthenticateUrl(), [resolvedEmail]);
        
        Logger.Debug("EnsureUser Output Value is - {Value}", _value);
        
        if (string.IsNullOrEmpty(_value))
        {
            userGroupToProcess = null;
            return false;
        }

        #region

        var peoplePickerValues = JsonConvert.DeserializeObject<List<PeoplePicker>>(_value);

        if (peoplePickerValues == null || !peoplePickerValues.Any())
        {
            Logger.Debug("PeoplePickerValue is empty.");
            userGroupToProcess = null;
            return false;
        }

        // The loop walks backwards so that RemoveAt only shifts entries that have already been
        // checked.
        for (var i = peoplePickerValues.Count - 1; i >= 0; i--)
        {
            var peoplePickerValue = peoplePickerValues[i];
            if (string.IsNullOrEmpty(peoplePickerValue.EntityType))
            {
                // skip empty entity type user
                Logger.Warn("User unable to be ensure as SharePoint user {UserResolvedEmail} and {ValuesKey}", resolvedEmail, peoplePickerValue.Key);
                FailedResolvedUsers.Add(peoplePickerValue.Key);
                peoplePickerValues.RemoveAt(i);
            }
        }
        
        if (!peoplePickerValues.Any())
        {
            userGroupToProcess = null;
            return false;
        }

        // The first entry that survives, in the service's own order, is cached and returned.
        userGroupToProcess = peoplePickerValues.First();

        AddPeoplePicker(userGroupToProcess);
        #endregion
        return true;
    }
    
    private string ResolveDefaultEmailIfRequired(string email)
    {
        if (!string.IsNullOrEmpty(email))
        {
            return email;
        }

        return DefaultUser;
    }
    
    /// <summary>
    /// A duplicate "LoginName@PrincipalType" key keeps its first id. A null result or any other
    /// failure is logged as a warning and rethrown, which stops SetAuthenticateUrl before it marks
    /// the manager authenticated.
    /// </summary>
    protected void GetSharePointSiteGroups(string authenticateUrl)
    {
        try
        {
            var sharePointSiteGroups = OneDriveCsom.GetSiteSharePointGroups(authenticateUrl);

            if (sharePointSiteGroups == null)
            {
                throw new Exception("failed to get site groups.");
            }

            Logger.Debug("updating site group against usersGroups.");

            foreach (var siteGroup in sharePointSiteGroups)
            {
                var userGroupValue = $"{siteGroup.LoginName}@{siteGroup.PrincipalType}";

                if (!_usersGroups.ContainsKey(userGroupValue))
                {
                    _usersGroups.Add(userGroupValue, siteGroup.Id);
                }
            }

            Logger.Debug("update completed against usersGroups. total items: {UsersGroupsCount}", _usersGroups.Count);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Exception retrieving site groups for user mapping: {ExceptionMessage}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Only users with FieldValues are considered, and sharing guests are skipped. A user needs a
    /// non-empty email that is not already a key, which includes group keys. An admin entry is
    /// added only alongside a new _usersGroups entry, so a repeated email never reaches the admins
    /// Add.
    /// </summary>
    protected void GetSiteUsers(string authenticateUrl)
    {
        try
        {
            Logger.Debug("retrieving site users.");

            var sharePointSiteUsers = OneDriveCsom.GetSiteUsers(authenticateUrl);

            if (sharePointSiteUsers == null)
            {
                throw new Exception("failed to get site users.");
            }

            foreach (var siteUser in sharePointSiteUsers.Where(x => x.FieldValues != null))
            {
                // Exclude shared link only users as accessing them will cause consistently to fail
                if (siteUser.FieldValues.TryGetValue(ApiConstant.IsShareByEmailGuestUser, out var isSharedLinkUser))
                {
                    // The user is skipped when the guest flag is present, non-null and parses
                    // as true.
                    if (isSharedLinkUser != null && bool.TryParse(isSharedLinkUser.ToString(), out var isSharedLinkUserBool) && isSharedLinkUserBool)
                    {
                        continue;
                    }
                }

                var email = (string)null;
                if (siteUser.FieldValues.TryGetValue(ApiConstant.USER_EMAIL, out var emailValue))
                {
                    // A value that is not a string yields null, and the user is then skipped.
                    email = emailValue as string;
                }

                if (!string.IsNullOrEmpty(email) && !_usersGroups.ContainsKey(email))
                {
                    _usersGroups.Add(email, siteUser.Id);

                    if (siteUser.FieldValues.TryGetValue(ApiConstant.IS_SITE_ADMIN, out var isSiteOwnerSetting))
                    {
                        if (isSiteOwnerSetting != null && bool.TryParse(isSiteOwnerSetting.ToString(), out var isSiteOwner) && isSiteOwner)
                        {
                            _siteCollectionAdmins.Add(ApiConstant.ScopeSiteCollection + "@" + email, siteUser.Id);
                        }
                    }
                }
            }

            Logger.Debug("update completed against usersGroups. total items: {UsersGroupsCount }", _usersGroups.Count);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "exception retrieving site users for user mapping: {ExceptionMessage}", ex.Message);
            throw;
        }
    }
}
