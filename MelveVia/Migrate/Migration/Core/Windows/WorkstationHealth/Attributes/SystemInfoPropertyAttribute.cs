using System;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

/// <summary>
/// Marks a model property that is read from WMI or the registry under its own name.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SystemInfoPropertyAttribute : Attribute
{
}
