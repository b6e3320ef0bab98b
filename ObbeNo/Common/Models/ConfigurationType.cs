namespace ObbeNo.Common.Models;

/// <summary>
/// How a batch configuration is organised: on its own, or as the parent of child batches.
/// </summary>
public enum ConfigurationType
{
    Express,
    Tenant
}
