using System;
using System.Collections.Generic;
using MelveVia.Web.API.Attributes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;
using ObbeNo.Domain.Interfaces;

namespace MelveVia.Web.API.Filters;

/// <summary>
/// Attribute form of AuthorizationFilterInternal, taking either a single check or a list of checks.
/// </summary>
public class AuthorizationTypeFilter : TypeFilterAttribute
{
    public AuthorizationTypeFilter(AuthorizationCheckType authorizationCheckType) : base(typeof(AuthorizationFilterInternal))
    {
        Arguments = new object[] { authorizationCheckType };
    }

    public AuthorizationTypeFilter(IList<AuthorizationCheckType> checkTypes) : base(typeof(AuthorizationFilterInternal))
    {
        Arguments = new object[] { checkTypes };
    }
}

/// <summary>
/// Attribute that copies a chosen action argument into the request's IUserInfoProvider before the
/// action runs.
/// </summary>
public class ExtractParameterToUserInfoProviderFilter : TypeFilterAttribute
{
    public ExtractParameterToUserInfoProviderFilter(UserInfoProviderParameterType parameterType) : base(typeof(ExtractParameterToUserInfoProviderFilterInternal))
    {
        Arguments = new Object[] { parameterType };
    }
}

// A second, older copy of ExtractParameterToUserInfoProviderFilterInternal (it reads a UiLanguage
// parameter type that UserInfoProviderParameterType does not have); the copy built is
// Filters/ExtractParameterToUserInfoProviderFilterInternal.cs.
#if OLDER_COPY
public class ExtractParameterToUserInfoProviderFilterInternal : IActionFilter
{
    #region Constructor

    public ExtractParameterToUserInfoProviderFilterInternal(IUserInfoProvider userInfoProvider, UserInfoProviderParameterType parameterType)
    {
        m_UserInfoProvider = userInfoProvider;
        m_ParameterType = parameterType;
    }

    #endregion

    #region Implementation of IActionFilter

    public void OnActionExecuting(ActionExecutingContext context)
    {
        // Only UiLanguage is handled; other parameter types do nothing.
        switch (m_ParameterType)
        {
            case UserInfoProviderParameterType.UiLanguage:

                // Matched by the exact argument key "UiLanguage". If the argument is absent, the
                // provider is left unchanged; a non-string value would fail the cast.
                if (context.ActionArguments.TryGetValue("UiLanguage", out object uiLanguageArg))
                {
                    m_UserInfoProvider.UiLanguage = (string)uiLanguageArg;
                }

                break;
        }
    }

    public void OnActionExecuted(ActionExecutedContext context)
    {
    }

    #endregion

    #region Data members

    private readonly IUserInfoProvider m_UserInfoProvider;
    private readonly UserInfoProviderParameterType m_ParameterType;

    #endregion
}
#endif
