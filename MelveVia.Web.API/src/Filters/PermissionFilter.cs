/*
 * Method-only action filter attribute that holds a minimum UserRole and reports whether a given
 * role passes.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Mvc;
using MelveVia.Web.API.Helpers;
using ObbeNo.Common.User;
using MelveVia.Web.API.Constants;

namespace MelveVia.Web.API.Filters;
[AttributeUsage(AttributeTargets.Method)]
public class PermissionFilter(UserRole minimumAllowedRole) : ActionFilterAttribute {

  public bool IsUserInRole(UserRole userRole) {

    // A role passes when its enum value is less than or equal to the minimum.
    if(userRole <= minimumAllowedRole) {
        return true;
    }

    return false;
  }
}
