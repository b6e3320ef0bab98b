namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A file saved with a batch configuration, such as the source file of its address
/// replacements.
/// </summary>
public class ConfigurationFile
{
    /// <summary>
    /// The name under which a batch keeps the source file of its address (domain) replacements.
    /// </summary>
    public const string SourceFileName = "DomainReplacementSource.csv";

    public int Id { get; set; }

    public Guid ConfigurationId { get; set; }

    public string Name { get; set; }

    public byte[]? Data { get; set; }

    public DateTime CreatedOn { get; set; }

    public Guid CreatedBy { get; set; }
}
