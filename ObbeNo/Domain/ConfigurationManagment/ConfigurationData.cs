using MelveVia.Migrate.Migration.Core;

namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// A batch's configuration with the batch's name.
/// </summary>
public class ConfigurationData
{
    public Configuration? Configuration { get; set; }

    public string? Name { get; set; }
}
