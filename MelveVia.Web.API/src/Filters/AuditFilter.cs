/*
 * Writes an audit entry before a controller action runs and, if an error key is set, another entry
 * when the action throws. The entry has a fixed message key, message values read by reflection
 * from the action's arguments along dotted property paths, the controller and action names, and a
 * JSON copy of all arguments. In that JSON, any property whose name looks sensitive has its value
 * masked. A path that cannot be resolved gives an empty string and a warning log, not an
 * exception. AuditTypeFilter supplies the keys and paths when the framework builds this filter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;
using MelveVia.Migrate.Common;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.Filters;
using NLog;
using ObbeNo.Domain.Interfaces;
using ObbeNo.Domain.Localization;

namespace MelveVia.Web.API.Filters;

/// <summary>
/// The class is both an action filter and an exception filter. OnException does not set
/// ExceptionHandled, so the exception keeps propagating after it is audited.
/// </summary>
public class AuditFilter : ActionFilterAttribute, IExceptionFilter
{
    #region PrivateMembers

    private static readonly Logger ms_Logger = LogManager.GetLogger(nameof(AuditFilter));
    private readonly IAuditManager m_AuditManager;
    private readonly string m_MessageInfoKey;
    /// <summary>
    /// These are dotted property expressions, not values. ResolveMessageArgs resolves them again on
    /// each request.
    /// </summary>
    private readonly string[] m_MessageArgs;
    private readonly string m_MessageErrorKey;

    #endregion


    #region Constructor

    /// <summary>
    /// auditManager comes from dependency injection, and the other values are the Arguments built
    /// by AuditTypeFilter. The error key is the only one allowed to be null.
    /// </summary>
    public AuditFilter(IAuditManager auditManager, string messageInfoKey, string[] messageArgs, string messageErrorKey = null)
    {
        ThrowIf.Argument.IsNull(auditManager, nameof(auditManager));
        ThrowIf.Argument.IsEmpty(messageInfoKey, nameof(messageInfoKey));
        ThrowIf.Argument.IsNull(messageArgs, nameof(messageArgs));
        m_AuditManager = auditManager;
        m_MessageInfoKey = messageInfoKey;
        m_MessageArgs = messageArgs;
        m_MessageErrorKey = messageErrorKey;
    }

    #endregion


    #region Override Methods

    public override void OnActionExecuting(ActionExecutingContext context)
    {
        // The controller and action names fall back to empty strings when there is no endpoint or
        // it carries no controller action metadata.
        Endpoint endpoint = context.HttpContext.GetEndpoint();
        ControllerActionDescriptor action = endpoint?.Metadata.GetMetadata<ControllerActionDescriptor>();
        string controllerName = action?.ControllerName ?? string.Empty;
        string actionName = action?.ActionName ?? string.Empty;
        // Auditing happens before the action body runs, so the entry is written even if the action
        // then fails.
        string actionArguments = SerializeActionArguments(context.ActionArguments);
        object[] messageArgs = ResolveMessageArgs(m_MessageArgs, context.ActionArguments);
        m_AuditManager.AuditAction(AuditMessage.Create(m_MessageInfoKey, messageArgs), controllerName, actionName,
            actionArguments);

        base.OnActionExecuting(context);
    }

    public void OnException(ExceptionContext context)
    {
        // A filter created with only an info key skips error auditing entirely.
        if (m_MessageErrorKey == null)
        {
            return;
        }

        m_AuditManager.AuditError(AuditMessage.Create(m_MessageErrorKey), context.Exception);
    }

    #endregion


    #region Private Methods

    /// <summary>
    /// Returns one value per path, in the same order as the paths. An empty path list gives an
    /// empty array.
    /// </summary>
    private static object[] ResolveMessageArgs(string[] pathExpressions, IDictionary<string, object> actionArguments)
    {
        if (pathExpressions.Length == 0)
        {
            return Array.Empty<object>();
        }

        object[] resolvedArgs = new object[pathExpressions.Length];
        for (int i = 0; i < pathExpressions.Length; i++)
        {
            resolvedArgs[i] = ResolveSinglePath(pathExpressions[i], actionArguments) ?? string.Empty;
        }

        return resolvedArgs;
    }


    /// <summary>
    /// Example: for the path "Settings.Name", an action argument whose type has a public Settings
    /// property is found, and the result is that argument's Settings.Name value as an object, not
    /// converted to a string. A blank path, no matching argument, a missing property, a null along
    /// the way or an exception each give an empty string.
    /// </summary>
    private static object ResolveSinglePath(string pathExpression, IDictionary<string, object> actionArguments)
    {
        if (string.IsNullOrWhiteSpace(pathExpression))
        {
            return string.Empty;
        }

        try
        {
            string[] segments = pathExpression.Split('.');
            // The first segment is not an argument name. It selects the action argument whose type
            // has a public instance property with that name.
            object current = ResolveRootArgument(segments[0], actionArguments);
            if (current == null)
            {
                ms_Logger.Warn(
                    "Audit filter could not resolve action argument '{RootSegment}' for path '{PathExpression}'.",
                    segments[0], pathExpression);
                return string.Empty;
            }

            // The loop starts at 0 because the first segment is also a property of the root
            // argument, and it is read on the first pass.
            for (int i = 0; i < segments.Length; i++)
            {
                PropertyInfo property = current.GetType()
                                               .GetProperty(segments[i], BindingFlags.Public | BindingFlags.Instance);
                if (property == null)
                {
                    ms_Logger.Warn(
                        "Audit filter could not resolve property '{PropertyName}' on path '{PathExpression}' for argument type '{ArgumentType}'.",
                        segments[i], pathExpression, current.GetType().Name);
                    return string.Empty;
                }

                current = property.GetValue(current);
                if (current == null)
                {
                    return string.Empty;
                }
            }

            return current;
        }
        catch (Exception exception)
        {
            // Reflection errors, such as a getter that throws or an ambiguous property match, are
            // logged and turned into an empty string, so a bad path does not make the filter
            // throw.
            ms_Logger.Warn(exception,
                "Audit filter could not safely resolve message argument from path '{PathExpression}'.",
                pathExpression);
            return string.Empty;
        }
    }


    private static object ResolveRootArgument(string rootSegmentName, IDictionary<string, object> actionArguments)
    {
        // Null arguments are skipped. When several arguments have the property, the first one the
        // dictionary yields wins.
        foreach (object actionArgument in actionArguments.Values)
        {
            if (actionArgument == null)
            {
                continue;
            }

            PropertyInfo property = actionArgument.GetType()
                                                  .GetProperty(rootSegmentName, BindingFlags.Public | BindingFlags.Instance);
            if (property != null)
            {
                return actionArgument;
            }
        }

        return null;
    }


    /// <summary>
    /// The dictionary is first serialized to a JsonDocument so the tree can be rewritten with
    /// sensitive values masked. The rewritten bytes are then decoded as UTF-8.
    /// </summary>
    private static string SerializeActionArguments(IDictionary<string, object> actionArguments)
    {
        using JsonDocument document = JsonSerializer.SerializeToDocument(actionArguments);
        using MemoryStream stream = new();
        // The writer is disposed in its own block so it flushes into the stream before ToArray is
        // called. Reading inside the block could return incomplete JSON.
        using (Utf8JsonWriter writer = new(stream))
        {
            WriteSanitized(writer, document.RootElement);
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }


    /// <summary>
    /// Copies the element recursively. Objects and arrays are rebuilt so that every nested property
    /// name is checked, and other value kinds are copied as they are.
    /// </summary>
    private static void WriteSanitized(Utf8JsonWriter writer, JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                foreach (JsonProperty property in element.EnumerateObject())
                {
                    writer.WritePropertyName(property.Name);
                    // The whole value is replaced, so a sensitive property holding an object or
                    // array becomes the single string "***". Top-level keys are checked too, and
                    // these are the action argument names.
                    if (IsSensitivePropertyName(property.Name))
                    {
                        writer.WriteStringValue("***");
                    }
                    else
                    {
                        WriteSanitized(writer, property.Value);
                    }
                }

                writer.WriteEndObject();
                break;
            case JsonValueKind.Array:
                writer.WriteStartArray();
                foreach (JsonElement item in element.EnumerateArray())
                {
                    WriteSanitized(writer, item);
                }

                writer.WriteEndArray();
                break;
            default:
                element.WriteTo(writer);
                break;
        }
    }


    /// <summary>
    /// Example: "Api_Key" becomes "apikey" and "refresh-token" becomes "refreshtoken", and both are
    /// sensitive because they contain a listed word. Matching is by substring, so a name such as
    /// "tokenCount" is masked too.
    /// </summary>
    private static bool IsSensitivePropertyName(string propertyName)
    {
        if (string.IsNullOrEmpty(propertyName))
        {
            return false;
        }

        string normalizedProperty = propertyName.ToLowerInvariant().Replace("_", string.Empty)
                                                .Replace("-", string.Empty);
        return normalizedProperty switch
        {
            "password" or "secret" or "token" or "connectionstring" or "apikey" => true,
            _ => normalizedProperty.Contains("password")
                 || normalizedProperty.Contains("secret")
                 || normalizedProperty.Contains("token")
                 || normalizedProperty.Contains("connectionstring")
                 || normalizedProperty.Contains("apikey")
        };
    }

    #endregion
}
