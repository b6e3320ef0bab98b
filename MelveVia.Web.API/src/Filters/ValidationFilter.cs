/*
 * Action filter that validates each non-null action argument with the FluentValidation validator
 * registered for its runtime type. Arguments with no registered validator are skipped. At the
 * first failing argument its errors go into ModelState and the request ends with 400; otherwise
 * the action runs.
 */
using FluentValidation;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Filters;

namespace MelveVia.Web.API.Filters;

public class ValidationFilter(IServiceProvider serviceProvider) : IAsyncActionFilter
{
  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next) 
  {
    foreach(var param in context.ActionDescriptor.Parameters)
    {
      if(!context.ActionArguments.TryGetValue(param.Name, out var arg) || arg == null) 
      {
        continue;
      }

      var type = arg.GetType();
      // The runtime type is used, so a derived argument needs a validator registered for the
      // derived type itself.
      var validatorTypeInterface = typeof(IValidator<>).MakeGenericType(type);
      var validator = serviceProvider.GetService(validatorTypeInterface) as IValidator;

      if(validator is null)
      {
        continue;
      }

      var validationContext = new ValidationContext<object>(arg);
      var validationResult = await validator.ValidateAsync(validationContext, context.HttpContext.RequestAborted);

      if(!validationResult.IsValid) 
      {
        foreach(var error in validationResult.Errors) 
        {
          context.ModelState.AddModelError(error.PropertyName, error.ErrorMessage);
        }

        context.Result = new BadRequestObjectResult(context.ModelState);
        return;
      }
    }
    await next();
  } 
}
