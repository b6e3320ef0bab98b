namespace ObbeNo.Domain.ConfigurationModels.Domain;

/// <summary>
/// The settings of a batch that hold the paths of its uploaded domain files; their names are the
/// names of the Configuration properties and of the files kept with the batch.
/// </summary>
public class DomainSettings
{
    public string? DomainReplacementsFile { get; set; }

    public string? CustomImagePath { get; set; }
}
