namespace MelveVia.Web.API.Helpers.ControllerHelpers.PermissionHelpers.PermissionHelpers.Abstracts.Interfaces;

/// <summary>
/// The domain replacement controller imports this namespace and uses nothing in it; this type
/// only makes the namespace exist.
/// </summary>
internal static class PermissionHelpersNamespace
{
}
