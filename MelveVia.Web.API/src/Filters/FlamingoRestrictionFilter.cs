/*
 * Nested attribute that blocks every action it decorates: it writes a 403 JSON ApiResponseDTO and
 * sets an EmptyResult without calling next, so the action never runs.
 */
namespace MelveVia.Web.API.Filters;

using MelveVia.Web.API.Constants;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

public class FlamingoRestrictionFilter 
{
  internal sealed class FlamingoRestrictionAttribute : ActionFilterAttribute
  {
    public override async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
      context.HttpContext.Response.StatusCode = StatusCodes.Status403Forbidden;
      await context.HttpContext.Response.WriteAsJsonAsync(new ApiResponseDTO<string>(ResponseMessageConstants.ResponseMessages.Flamingo));
      context.Result = new EmptyResult();
    }
  }
}
