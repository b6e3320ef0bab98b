namespace MelveVia.Web.API.Attributes;

using System.Collections.Generic;
using System.Reflection;
using System.Security.Claims;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Web.API.Filters;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.Utils;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories.Interfaces;
using ObbeNo.Domain.Interfaces;

/// <summary>
/// Filter attribute for implementing authorization checks on controller actions.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Method)]
internal sealed class AuthorizationFilterInternal : ActionFilterAttribute
{
    private readonly IList<AuthorizationCheckType> _authorizationCheckType;
    private readonly ILogger<AuthorizationFilterInternal> _logger;

    /// <summary>
    /// Represents the authorization repository used for checking user permissions and roles.
    /// </summary>
    private readonly IAuthorizationRepository _authorizationRepository;

    /// <summary>
    /// Provides functionality to auditing events and changes within the system.
    /// </summary>
    private readonly IAuditManager _auditManager;

    /// <summary>
    /// Provides management functionalities for user roles within the application.
    /// </summary>
    private readonly RoleManager<IdentityRole<Guid>> _roleManager;

    /// <summary>
    /// Provides information about the current user, including profile, settings, and context.
    /// </summary>
    private readonly IUserInfoProvider _userInfoProvider;

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationFilterInternal"/> class.
    /// </summary>
    /// <param name="logger">The logger instance for recording diagnostic information.</param>
    /// <param name="userInfoProvider">Provides user identity and claims information.</param>
    /// <param name="authorizationRepository">Manages authorization rules and user permissions.</param>
    /// <param name="auditManager">Handles audit logging for user actions and system events.</param>
    /// <param name="roleManager">Manages user roles and their permissions within the application.</param>
    public AuthorizationFilterInternal(
        ILogger<AuthorizationFilterInternal> logger,
        IUserInfoProvider userInfoProvider,
        IAuthorizationRepository authorizationRepository,
        IAuditManager auditManager,
        RoleManager<IdentityRole<Guid>> roleManager)
        : this(logger, userInfoProvider, authorizationRepository, auditManager, roleManager, AuthorizationCheckType.None)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationFilterInternal"/> class.
    /// </summary>
    /// <param name="logger">The logger instance for recording diagnostic information.</param>
    /// <param name="userInfoProvider">Provides access to current user information including user ID, role, and login details.</param>
    /// <param name="authorizationRepository">Repository for managing user authorization and permission data.</param>
    /// <param name="auditManager">Manager for handling audit trail and logging user actions within the system.</param>
    /// <param name="roleManager">ASP.NET Core Identity role manager for validating user roles and permissions.</param>
    /// <param name="authorizationCheckType">Specifies the authorization check mode to be applied when validating user access.</param>
    public AuthorizationFilterInternal(
        ILogger<AuthorizationFilterInternal> logger,
        IUserInfoProvider userInfoProvider,
        IAuthorizationRepository authorizationRepository,
        IAuditManager auditManager,
        RoleManager<IdentityRole<Guid>> roleManager,
        AuthorizationCheckType authorizationCheckType)
    {
        // A single check type is wrapped in a one-element list, so the checking loop treats every
        // constructor the same way. The parameterless-type constructor passes None, which leaves
        // only the role check.
        this._authorizationCheckType = [authorizationCheckType];
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this._userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        this._authorizationRepository = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
        this._auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
        this._roleManager = roleManager ?? throw new ArgumentNullException(nameof(roleManager));
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="AuthorizationFilterInternal"/> class.
    /// </summary>
    /// <param name="logger">The logger instance for recording diagnostic information.</param>
    /// <param name="userInfoProvider">Provides access to current user information including user ID, role, and profile details.</param>
    /// <param name="authorizationRepository">Repository for managing and querying user authorization rules and permissions.</param>
    /// <param name="auditManager">Manager for handling audit trail and logging user actions within the system.</param>
    /// <param name="roleManager">ASP.NET Core Identity role manager for validating user roles and permissions.</param>
    /// <param name="authorizationCheckType">List of authorization check types to be performed. Multiple checks enable complex permission validation scenarios.</param>
    public AuthorizationFilterInternal(
        ILogger<AuthorizationFilterInternal> logger,
        IUserInfoProvider userInfoProvider,
        IAuthorizationRepository authorizationRepository,
        IAuditManager auditManager,
        RoleManager<IdentityRole<Guid>> roleManager,
        IList<AuthorizationCheckType> authorizationCheckType)
    {
        this._logger = logger ?? throw new ArgumentNullException(nameof(logger));
        this._userInfoProvider = userInfoProvider ?? throw new ArgumentNullException(nameof(userInfoProvider));
        this._authorizationRepository = authorizationRepository ?? throw new ArgumentNullException(nameof(authorizationRepository));
        this._auditManager = auditManager ?? throw new ArgumentNullException(nameof(auditManager));
        this._roleManager = roleManager ?? throw new ArgumentNullException(nameof(roleManager));
        // The list is kept as passed, not copied, so changes made to it afterwards by its owner
        // change which checks run.
        this._authorizationCheckType = authorizationCheckType ?? throw new ArgumentNullException(nameof(authorizationCheckType));
    }

    /// <summary>
    /// Gets the unique identifier of the current user.
    /// </summary>
    /// <returns>The unique identifier of the current user.</returns>
    private Guid GetUserId()
    {
        // This reads CurrentUser on every call, so the provider must have a current user for the
        // request. Logging a refusal also depends on this.
        return this._userInfoProvider.CurrentUser.UserId;
    }

    /// <summary>
    /// Gets the unique identifier of the current user's role.
    /// </summary>
    /// <returns>The unique identifier of the current user's role.</returns>
    private Guid? GetUserRoleId()
    {
        return this._userInfoProvider.CurrentUser.RoleId;
    }

    /// <summary>
    /// Gets the current user's claims name.
    /// </summary>
    /// <returns>The current user's claims name.</returns>
    private string GetUserClaimsName()
    {
        // The login is passed to the repository as the user's identity for resource checks and
        // appears in every refusal log.
        return this._userInfoProvider.CurrentUser.Login;
    }

    /// <summary>
    /// Gets the unique identifier of the customer associated with the current user.
    /// </summary>
    /// <returns>The unique identifier of the customer.</returns>
    private Guid GetCustomerId()
    {
        return this._userInfoProvider.CurrentUser.CustomerId;
    }

    /// <summary>
    /// Gets the unique identifier of the current project.
    /// </summary>
    /// <returns>The project's unique identifier, or <c>null</c> if not set.</returns>
    private Guid? GetProjectId()
    {
        // Guid.Empty is treated as not set, so callers see null instead of an all-zero id.
        if (this._userInfoProvider.ProjectId != Guid.Empty)
        {
            return this._userInfoProvider.ProjectId;
        }

        return null;
    }

    /// <summary>
    /// Gets the current configuration ID from the user info provider.
    /// </summary>
    /// <returns>The configuration ID, or <c>null</c> if the configuration ID is empty.</returns>
    private Guid? GetConfigurationId()
    {
        // As with the project id, Guid.Empty is reported as null.
        if (this._userInfoProvider.ConfigurationId != Guid.Empty)
        {
            return this._userInfoProvider.ConfigurationId;
        }

        return null;
    }

    /// <summary>
    /// Executes an asynchronous action filter that performs permission checks.
    /// Validates user role access and parameter-based authorization before allowing the action to execute.
    /// </summary>
    /// <param name="context">The context for the action being executed, containing HTTP context, action descriptors, and route data.</param>
    /// <param name="next">The delegate to be executed if authorization succeeds.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    /// <exception cref="ForbiddenException">Thrown when user's role lacks required permissions or parameter-based authorization fails.</exception>
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var controllerActionDescriptor = GetControllerActionDescriptor(context);
        // The permission filter is looked up from its own descriptor lookup, so a missing endpoint
        // leaves both this value and the role null and the role check does not run.
        var permissionFilter = GetPermissionFilter(context);

        // Get user's role
        var userRole = await GetUserRoleName(controllerActionDescriptor)
            .ConfigureAwait(false);

        // Users with insufficient permissions will be alerted
        if (permissionFilter is not null
            && userRole.HasValue
            && !permissionFilter.IsUserInRole(userRole.Value))
        {
            // HandleUserForbiddenAccess always throws ForbiddenException, so a failed role check
            // ends the request here and no resource check runs. The role check is skipped when the
            // action has no PermissionFilter or when no role could be resolved.
            HandleUserForbiddenAccess(controllerActionDescriptor);
        }

        // Get parameter list for the controller action
        var parameters = GetParameterInfo(controllerActionDescriptor);

        // Check types run in list order, and the first one that fails throws through
        // HandleUserForbiddenAccess. None entries are skipped, so the default list of [None]
        // leaves only the role check above.
        foreach (var authorizationCheckType in this._authorizationCheckType)
        {
            // User tries to get access resources, which don't belong to him/her.
            // Forbidden access. Only for authorized users
            if (authorizationCheckType is not AuthorizationCheckType.None
                && await this.CheckUserAccessToResources(context, parameters, authorizationCheckType)
                    .ConfigureAwait(false) is not true)
            {
                // User tries to get access resources, which don't belong to him/her.
                // Forbidden access. Only for authorized users
                this.HandleUserForbiddenAccess(controllerActionDescriptor);

                // Break here, no need to call next.
                break;
            }
        }

        // Execute the next filter or action method
        await base.OnActionExecutionAsync(context, next).ConfigureAwait(false);
    }

    /// <summary>
    /// Checks user's access rights. Validates whether the current user has the necessary permissions
    /// to access the requested resource based on the authorization check type.
    /// </summary>
    /// <param name="context">Action executing context containing HTTP request information.</param>
    /// <param name="parameters">List of action method parameters used to extract resource identifiers.</param>
    /// <param name="authorizationCheckType">Type of authorization check to perform. Defaults to <see cref="AuthorizationCheckType.None"/>.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains <c>true</c> if the user has access, otherwise <c>false</c>.</returns>
    private async Task<bool> CheckUserAccessToResources(ActionExecutingContext context, List<ParameterInfo> parameters, AuthorizationCheckType authorizationCheckType = AuthorizationCheckType.None)
    {
        // The login and user id are read once per check type, because the loop in
        // OnActionExecutionAsync calls this method once for each entry.
        var userClaimsName = this.GetUserClaimsName();
        var userId = this.GetUserId();

        // 1. Try to get customerId
        Guid? customerId = this.GetCustomerId();

        // 2. Try to get projectId from parameter
        Guid? projectId = this.GetParameterValue<Guid?>(
            context.ActionArguments,
            parameters,
            ParameterMap.ProjectParameter);

        // 3. Try to get configurationId from parameter
        Guid? configurationId = this.GetParameterValue<Guid?>(
            context.ActionArguments,
            parameters,
            ParameterMap.ConfigurationParameter);

        // 4. The connections, archives, audits, users and customers the request names
        var resourceIds = new ResourceAccessIds();
        resourceIds.ConnectionIds.AddRange(this.GetParameterValues(context.ActionArguments, parameters, ParameterMap.ConnectionId).OfType<int>());
        resourceIds.ArchiveIds.AddRange(this.GetParameterValues(context.ActionArguments, parameters, ParameterMap.ArchiveId).OfType<int>());
        resourceIds.AuditIds.AddRange(this.GetParameterValues(context.ActionArguments, parameters, ParameterMap.AuditId).OfType<int>());
        resourceIds.UserIds.AddRange(this.GetParameterValues(context.ActionArguments, parameters, ParameterMap.UserId).OfType<string>().Where(id => id.Length > 0));
        resourceIds.CustomerIds.AddRange(this.GetParameterValues(context.ActionArguments, parameters, ParameterMap.CustomerId).OfType<Guid>().Where(id => id != Guid.Empty));

        // The customer id always comes from the signed-in user, never from the request. Project
        // and configuration ids come from the action arguments and are null when no mapped
        // parameter or property supplies them; each other mapped id must belong to the customer.
        var hasAccess = await this._authorizationRepository.CheckUserResourceAccess(customerId, projectId, configurationId, userClaimsName, authorizationCheckType, resourceIds);
        if (hasAccess is false)
        {
            // Only the outcome is logged here; the caller turns the false result into the
            // forbidden response.
            this._logger.LogWarning("Customer access is forbidden. User claim name: '{userClaimName}', user id: '{userId}', customer id: '{customerId}', project id: '{projectId}', configuration id: '{configurationId}'.", userClaimsName, userId, customerId, projectId, configurationId);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Gets the unique identifier of the role that matches the specified user role.
    /// </summary>
    /// <param name="userRole">The user role to look up.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the role's unique identifier, or <c>null</c> if no such role exists.</returns>
    private async Task<Guid?> GetRoleId(UserRole userRole)
    {
        // The role is looked up by the enum member's name, so a stored role name must match it
        // exactly. The method returns null when no stored role matches.
        var role = await this._roleManager.FindByNameAsync(userRole.ToString());
        return role?.Id;
    }

    /// <summary>
    /// Handles forbidden access by a user to a specific resource.
    /// </summary>
    /// <param name="controllerActionDescriptor">Describes the controller and action to be executed.</param>
    /// <exception cref="ForbiddenException">Thrown to indicate that access to the specified resource is not allowed for the user.</exception>
    private void HandleUserForbiddenAccess(ControllerActionDescriptor controllerActionDescriptor)
    {
        // The descriptor may be null here, so empty names are logged instead of throwing
        // NullReferenceException before the ForbiddenException.
        var controllerName = controllerActionDescriptor?.ControllerName ?? string.Empty;

        var actionName = controllerActionDescriptor?.ActionName ?? string.Empty;
        // The user's login and id are read again at this point, so the log shows the current user
        // even when no resource check ran.
        this._logger.LogWarning("User has no rights to access: '{controllerName}' - '{actionName}'. User claim name: '{usermClaimName}', user id: '{userId}'.", controllerName, actionName, this.GetUserClaimsName(), this.GetUserId());

        // Throwing instead of returning means every caller stops at this line, and callers never
        // get control back after a refusal.
        throw new ForbiddenException("User is forbidden to access this resource!");
    }

    /// <summary>
    /// Extracts a parameter value from the provided collection based on its mapping.
    /// </summary>
    /// <typeparam name="T">The expected type of the parameter value.</typeparam>
    /// <param name="actionArguments">Dictionary of action method arguments, where keys are parameter names and values are the corresponding argument values.</param>
    /// <param name="parameters">List of method parameters containing their type and name information.</param>
    /// <param name="parameterMap">The mapping type to find and extract the corresponding parameter value.</param>
    /// <returns>The extracted parameter value cast to the specified type T, or default(T) if not found or not of the expected type.</returns>
    private T GetParameterValue<T>(IDictionary<string, object> actionArguments, List<ParameterInfo> parameters, ParameterMap parameterMap)
    {
        // default(T) is what comes back when nothing matches, so for Guid? a missing id reaches
        // the repository as null.
        T value = default;

        // A parameter marked IdentityParameter takes priority. When one exists, its argument is
        // returned for every requested parameterMap, provided it is of type T, and no complex
        // object is searched.
        var customerIdParameter = parameters.FirstOrDefault(p => this.GetParameterMap(p) == ParameterMap.IdentityParameter);
        var parameterInput = false;

        if (customerIdParameter is null)
        {
            // This is the fallback when no identity parameter exists. Only the first parameter
            // marked ComplexObject is used, and its properties are searched for one tagged with
            // the requested parameterMap.
            customerIdParameter = parameters.FirstOrDefault(p => this.GetParameterMap(p) == ParameterMap.ComplexObject);
            parameterInput = true;
        }

        if (customerIdParameter is not null)
        {
            if (parameterInput)
            {
                // First throws InvalidOperationException if the action arguments hold no entry
                // under the parameter's name, for example when nothing was bound to it.
                var rs = actionArguments.First(kvp => kvp.Key == customerIdParameter.Name);
                // A null bound object leaves type null, so no property is found and the default of
                // T is returned.
                var type = rs.Value?.GetType();
                var customerIdProperty = type?.GetProperties().FirstOrDefault(prop =>
                {
                    var attribute = prop.GetCustomAttributes<AuthorizationMapAttribute>().FirstOrDefault();
                    return attribute != null && attribute.ParameterMap == parameterMap;
                });

                if (customerIdProperty != null)
                {
                    // The unboxing cast needs the property to hold a T or null. A Guid property
                    // works for T = Guid? and a null value gives null, but a property of another
                    // type throws InvalidCastException.
                    value = (T)customerIdProperty.GetValue(rs.Value);
                }
            }
            else
            {
                var rs = actionArguments.First(kvp => kvp.Key == customerIdParameter.Name).Value;
                if (rs != null)
                {
                    // A value of a different type is ignored rather than cast, so the result stays
                    // default, which is null for Guid?.
                    if (rs is T typedValue)
                    {
                        value = typedValue;
                    }
                }
            }
        }

        return value;
    }

    /// <summary>
    /// The values of every parameter tagged with <paramref name="parameterMap"/>, and of every
    /// property so tagged on the first parameter marked ComplexObject; null values are left out.
    /// </summary>
    private IEnumerable<object> GetParameterValues(IDictionary<string, object> actionArguments, List<ParameterInfo> parameters, ParameterMap parameterMap)
    {
        foreach (var parameter in parameters.Where(p => this.GetParameterMap(p) == parameterMap))
        {
            if (actionArguments.TryGetValue(parameter.Name!, out var value) && value != null)
            {
                yield return value;
            }
        }

        var complexParameter = parameters.FirstOrDefault(p => this.GetParameterMap(p) == ParameterMap.ComplexObject);
        if (complexParameter != null && actionArguments.TryGetValue(complexParameter.Name!, out var complexObject) && complexObject != null)
        {
            foreach (var property in complexObject.GetType().GetProperties()
                         .Where(prop => prop.GetCustomAttributes<AuthorizationMapAttribute>().FirstOrDefault()?.ParameterMap == parameterMap))
            {
                if (property.GetValue(complexObject) is { } value)
                {
                    yield return value;
                }
            }
        }
    }

    /// <summary>
    /// Extracts the <see cref="ParameterMap"/> from the <see cref="AuthorizationMapAttribute"/> applied to the parameter.
    /// </summary>
    /// <param name="parameter">The parameter to extract the map from.</param>
    /// <returns>The <see cref="ParameterMap"/> value if found; otherwise, <c>null</c>.</returns>
    private ParameterMap? GetParameterMap(ParameterInfo parameter)
    {
        // A parameter without AuthorizationMapAttribute maps to null, so it never matches
        // IdentityParameter or ComplexObject.
        ParameterMap? parameterMap = null;

        var parameterMapAttribute = parameter.GetCustomAttributes(typeof(AuthorizationMapAttribute));
        if (!parameterMapAttribute.IsNullOrEmpty())
        {
            // Only the first AuthorizationMapAttribute on a parameter is used.
            parameterMap = ((AuthorizationMapAttribute)parameterMapAttribute.First()).ParameterMap;
        }

        return parameterMap;
    }

    /// <summary>
    /// Retrieves the <see cref="PermissionFilter"/> attribute from the action method of the specified context.
    /// </summary>
    /// <param name="context">The context of the action executing, which includes descriptors and attributes of the action.</param>
    /// <returns>The <see cref="PermissionFilter"/> instance if found; otherwise, <c>null</c>.</returns>
    private PermissionFilter GetPermissionFilter(ActionExecutingContext context)
    {
        var controllerActionDescriptor = this.GetControllerActionDescriptor(context);

        if (controllerActionDescriptor is not null)
        {
            var methodInfo = controllerActionDescriptor.MethodInfo;
            // Only the first PermissionFilter on the method counts. Attributes on the controller
            // class are not read here.
            return methodInfo.GetCustomAttributes(typeof(PermissionFilter)).FirstOrDefault() as PermissionFilter;
        }

        return null;
    }

    /// <summary>
    /// Gets the user role name for the current user based on the controller action descriptor.
    /// </summary>
    /// <param name="controllerActionDescriptor">Describes the controller and action to be executed.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the <see cref="UserRole"/> enum value if the user's claims contain a valid role, otherwise <c>null</c>.</returns>
    private async Task<UserRole?> GetUserRoleName(ControllerActionDescriptor? controllerActionDescriptor)
    {
        // Without a descriptor no role is resolved, and the caller then skips the role check.
        if (controllerActionDescriptor is not null)
        {
            var roleId = this.GetUserRoleId();
            // The role id may be null when the current user carries no role. The result then
            // depends on UserRoleUtil.GetRoleEnum, and a null result also skips the role check.
            return await UserRoleUtil.GetRoleEnum(this._roleManager, roleId);
        }

        return null;
    }

    /// <summary>
    /// Gets the ControllerActionDescriptor from the action executing context.
    /// </summary>
    /// <param name="context">The context of the action executing.</param>
    /// <returns>The <see cref="ControllerActionDescriptor"/> instance if found; otherwise, <c>null</c>.</returns>
    private ControllerActionDescriptor? GetControllerActionDescriptor(ActionExecutingContext context)
    {
        // The descriptor is read from endpoint metadata, so it is null when no endpoint was
        // selected for the request.
        return context.HttpContext.GetEndpoint()?.Metadata.GetMetadata<ControllerActionDescriptor>();
    }

    /// <summary>
    /// Gets the list of parameters for the specified controller action descriptor.
    /// </summary>
    /// <param name="controllerActionDescriptor">Describes the controller and action to be executed.</param>
    /// <returns>A list of parameter information for the action.</returns>
    private List<ParameterInfo> GetParameterInfo(ControllerActionDescriptor controllerActionDescriptor)
    {
        if (controllerActionDescriptor is not null)
        {
            var methodInfo = controllerActionDescriptor.MethodInfo;
            // Parameters are returned in declaration order, so when several carry the same map,
            // the first declared one wins in GetParameterValue.
            return methodInfo.GetParameters().ToList();
        }
        else
        {
            // With no descriptor the list is empty, so GetParameterValue finds nothing and the
            // project and configuration ids become null.
            return [];
        }
    }
}
