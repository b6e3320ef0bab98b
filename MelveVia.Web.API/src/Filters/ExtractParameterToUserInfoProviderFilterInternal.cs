/*
 * Action filter that takes a Guid for one UserInfoProviderParameterType from a controller action's
 * arguments and stores it on the current user's configuration info before the action runs. It
 * first looks for a parameter marked with a matching UserInfoProviderMapAttribute. Failing that,
 * it looks for a marked property anywhere inside a parameter's type, found breadth-first over
 * property types and then read breadth-first from the bound object graph. A missing or null value
 * logs a warning and leaves the user unchanged; a value that is not a Guid ends the request with
 * BadRequestException.
 */
namespace MelveVia.Web.API.Filters;

using Attributes;
using Helpers.ExceptionTypes;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.Logging;
using ObbeNo.Common.User;
using System.Linq;
using System.Reflection;

public class ExtractParameterToUserInfoProviderFilterInternal(
  UserInfoProviderParameterType parameterType, 
  IUserInfoProvider userInfoProvider,
  ILogger<ExtractParameterToUserInfoProviderFilterInternal> logger
) : ActionFilterAttribute {

  private readonly UserInfoProviderParameterType _parameterType = parameterType;
  private readonly IUserInfoProvider _userInfoProvider = userInfoProvider ?? throw new ArgumentNullException("userInfoProvider must not be null");
  private readonly ILogger<ExtractParameterToUserInfoProviderFilterInternal> _logger = logger ?? throw new ArgumentNullException("logger must not be null");

  public override void OnActionExecuting(ActionExecutingContext context) {

    // Only controller endpoints carry a ControllerActionDescriptor, and its MethodInfo supplies
    // the parameter list used below.
    ControllerActionDescriptor? actionDescriptor = context.HttpContext.GetEndpoint()?.Metadata.GetMetadata<ControllerActionDescriptor>();
    if(actionDescriptor == null) { //means action was not controller method 
      _logger.LogWarning("The attribute cannot be applied to non-controller methods." );
      return;
    }

    ParameterInfo[] parameters = actionDescriptor.MethodInfo.GetParameters();
    object? arg = FindArgument(parameters, context.ActionArguments);
    if (arg == null) {
      _logger.LogWarning("Parameter with UserInfoProviderParameterType '{ParameterType}' not found, not valid or the value is null. Skipping this filter.", _parameterType);
      return;
    }

    // The value is parsed from its string form, so Guid and string arguments both work: a Guid
    // argument round-trips through ToString, while a string such as "abc" throws.
    if(!Guid.TryParse(arg.ToString(), out Guid guid)) {
      throw new BadRequestException($"{arg} is not a valid guid. A valid guid must be a value for {_parameterType}");
    }

    SetUserInfoProvider(guid);
  }

  private object? FindArgument(ParameterInfo[] parameters, IDictionary<string, object?> arguments) {

    //First check for a parameter that carries the matching attribute for a more precise match
    //Else assume parameter is a complex class and find the first property with the matching attribute UserInfoProviderMapAttribute
    ParameterInfo? parameter =  parameters.FirstOrDefault(x => x.GetCustomAttribute<UserInfoProviderMapAttribute>()?.ParameterType == _parameterType);
    // A marked parameter that is absent from ActionArguments falls through to the property search
    // instead of returning null.
    if(parameter != null && arguments.TryGetValue(parameter.Name!, out object? arg)) {
      if(arg == null) {
        _logger.LogWarning("Parameter with UserInfoProviderParameterType '{ParameterType}' is a complex object but it's null. Skipping this filter.", _parameterType);
        return null; 
      }
      return arg;
    }

    Func<PropertyInfo, bool> predicate = IsMatch;
    // Parameters are tried in declaration order, and one whose type has a marked property but
    // whose bound value is null is passed over for the next.
    foreach (ParameterInfo param in parameters) 
    {
      PropertyInfo? property = FindPropertyRecursively(param.ParameterType, predicate);
      if(property != null && arguments.TryGetValue(param.Name!, out object? value) && value != null) {
        // The property is read from the object in the parameter's value that holds it, so a match
        // found on a nested type is read from that nested object.
        return ReadPropertyValue(value, property);
      }
    }

    return null;
  }
  
  /// <summary>
  /// Parameter types other than ConfigurationId and ProjectId match no case, so the Guid is parsed
  /// but not stored.
  /// </summary>
  private void SetUserInfoProvider(Guid id) {
    switch(_parameterType) {
      case UserInfoProviderParameterType.ConfigurationId: 
        _userInfoProvider.CurrentUser.ConfigurationInfo.ConfigurationId = id;
        break;
      case UserInfoProviderParameterType.ProjectId: 
        _userInfoProvider.CurrentUser.ConfigurationInfo.ProjectId = id;
        break;
    }
  }

  /// <summary>
  /// The walk is breadth-first over public instance property types, so a shallower match wins. The
  /// visited set stops cycles such as a type that holds itself, and simple types are not descended
  /// into.
  /// </summary>
  private PropertyInfo? FindPropertyRecursively(Type type, Func<PropertyInfo, bool> predicate) {
    var queue = new Queue<Type>();
    var visited = new HashSet<Type>();
    queue.Enqueue(type);
    visited.Add(type);

    while (queue.Count > 0) {
        Type current = queue.Dequeue();
        foreach (PropertyInfo property in current.GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
          if(predicate(property)) {
            return property;
          }
          
          Type pType = property.PropertyType;
          if(!IsSimpleType(pType) && visited.Add(pType)) { 
             queue.Enqueue(pType);
          }
        }
    }

    return null;
  }

  /// <summary>
  /// Example: an Order argument has a Details property whose class declares the matched ProjectId.
  /// The walk dequeues Order and enqueues its Details value, then sees that it is an instance of
  /// the declaring type and returns its ProjectId. Indexers and unreadable properties are skipped
  /// because GetValue cannot read them without arguments.
  /// </summary>
  private object? ReadPropertyValue(object root, PropertyInfo target) {
    var queue = new Queue<object>();
    var visited = new HashSet<Type>();
    queue.Enqueue(root);
    visited.Add(root.GetType());

    while (queue.Count > 0) {
      object current = queue.Dequeue();
      if (target.DeclaringType!.IsInstanceOfType(current)) {
        return target.GetValue(current);
      }
      foreach (PropertyInfo property in current.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)) {
        if (IsSimpleType(property.PropertyType) || !property.CanRead || property.GetIndexParameters().Length > 0) {
          continue;
        }
        object? child = property.GetValue(current);
        if (child != null && visited.Add(child.GetType())) {
          queue.Enqueue(child);
        }
      }
    }

    return null;
  }

  private bool IsSimpleType(Type type) {
    return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime);
  }

  private bool IsMatch(PropertyInfo pr) {
    return pr.GetCustomAttribute<UserInfoProviderMapAttribute>()?.ParameterType == _parameterType;
  }
}
