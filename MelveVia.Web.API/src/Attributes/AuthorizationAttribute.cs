using System.Security.Claims;
using MelveVia.Web.API.Common;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common.User;

namespace MelveVia.Web.API.Attributes;

/// <summary>
/// Specifies the types of authorization checks to be performed against the requested resource.
/// </summary>
public enum AuthorizationCheckType
{
    //  Not set / explicit default
    None = 0,
    /// <summary>
    /// Values are explicit; keep them stable if they are stored or sent as integers.
    /// </summary>
    ConfigurationDataAccess = 1,
    ProjectDataAccess = 2,
    CustomerDataAccess = 3,
    ArchiveDataAccess = 4,
    ProgressDataAccess = 5,
    AuditDetailsAccess = 6,
    EditUser = 7,
    ConnectionDataAccess = 8
}

/// <summary>
/// Specifies the types of parameters that can be mapped during data or resource access checks.
/// </summary>
/// <remarks>
/// Use this enumeration to indicate which kind of resource identifier or composite data structure
/// is being referenced in authorization or validation logic. This is typically utilized in scenarios
/// involving role-based access control, resource lookup, or input validation for the API endpoints.
/// </remarks>
public enum ParameterMap
{
    /// <summary>
    /// No explicit values, so inserting a member shifts the numbers of all that follow it.
    /// </summary>
    ComplexObject,
    ConfigurationId,
    ProjectId,
    CustomerId,
    ArchiveId,
    AuditId,
    UserId,
    ConnectionId,
    // The names the authorization filter asks for: a direct identity parameter, and the project
    // and batch ids under their other spelling.
    IdentityParameter,
    ProjectParameter = ProjectId,
    ConfigurationParameter = ConfigurationId
}

/// <summary>
/// Values mirror the names in AuthorizationCheckType but use a separate numbering starting at zero.
/// </summary>
public enum UserInfoProviderParameterType
{
    ConfigurationId = 0,
    ProjectId = 1,
}
