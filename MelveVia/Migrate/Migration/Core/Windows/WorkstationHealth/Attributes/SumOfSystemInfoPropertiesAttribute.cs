using System;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

/// <summary>
/// Marks a property whose value is the sum over every returned WMI instance.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public class SumOfSystemInfoPropertiesAttribute : Attribute
{
}
