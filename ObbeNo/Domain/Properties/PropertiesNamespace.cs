namespace ObbeNo.Domain.Properties;

/// <summary>
/// The batch settings requests import this namespace and use nothing in it; this type only makes
/// the namespace exist.
/// </summary>
internal static class PropertiesNamespace
{
}
