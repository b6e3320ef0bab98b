using System;

namespace MelveVia.Migrate.Migration.Core.Windows.WorkstationHealth.Attributes;

/// <summary>
/// Names the WMI class that a model is read from (WmiReader.Read selects from it).
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class WmiClassAttribute : Attribute
{
    public WmiClassAttribute(string wmiClassName)
    {
        WmiClassName = wmiClassName;
    }

    public string WmiClassName
    {
        get;
    }
}
