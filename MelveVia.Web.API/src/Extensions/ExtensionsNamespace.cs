namespace MelveVia.Web.API.Extensions;

/// <summary>
/// The Microsoft 365 connections controller imports this namespace and uses nothing in it; this
/// type only makes the namespace exist.
/// </summary>
internal static class ExtensionsNamespace
{
}
