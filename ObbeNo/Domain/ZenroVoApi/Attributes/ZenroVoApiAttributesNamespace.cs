namespace ObbeNo.Domain.ZenroVoApi.Attributes;

/// <summary>
/// The batch settings helper imports this namespace and uses nothing in it; this type only makes
/// the namespace exist.
/// </summary>
internal static class ZenroVoApiAttributesNamespace
{
}
