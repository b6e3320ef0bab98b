namespace ObbeNo.Common.User;

/// <summary>
/// The project and batch (configuration) a request works on, as its headers name them.
/// </summary>
public class ConfigurationInfo
{
    public Guid ProjectId { get; set; }

    public Guid ConfigurationId { get; set; }

    public string ConfigurationName { get; set; }

    public string ApplicationName { get; set; }
}
