namespace MelveVia.Web.API.BusyStates;

/// <summary>
/// The domain replacement controller imports this namespace and uses nothing in it; this type
/// only makes the namespace exist.
/// </summary>
internal static class BusyStatesNamespace
{
}
