using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.Attributes;

/// <summary>
/// Names the property of the engine's Configuration that a connection setting fills when the
/// connection is a batch's source or its destination. A setting that goes to different properties
/// on each side carries one attribute per side, the source one first: PlatformConnectionType.Source
/// is 0, so a Source attribute is also taken as matching a destination by HasFlag.
/// </summary>
[AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
public class ConnectionConfigMapAttribute : Attribute
{
    public ConnectionConfigMapAttribute(PlatformConnectionType platformConnectionType, string propertyName)
    {
        PlatformConnectionType = platformConnectionType;
        PropertyName = propertyName;
    }

    public PlatformConnectionType PlatformConnectionType { get; }

    /// <summary>
    /// The Configuration property; for a file setting, also the name its file is kept under.
    /// </summary>
    public string PropertyName { get; }
}
