namespace MelveVia.Grpc.Common.Models;

public class ExecutePowershellParametersDto
{
    /// <summary>
    /// Null when the script is not tied to a configuration.
    /// </summary>
    public Guid? ConfigurationId { get; set; }
    public string Script { get; set; }
    /// <summary>
    /// Key and value pairs, so a key may appear more than once.
    /// </summary>
    public List<KeyValuePair<string, string>> ReplacementVars { get; set; }
    public string Step { get; set; }
    public bool ThrowException { get; set; }

    /// <summary>
    /// Indicates that script will only be executed after use selects Start and to refresh the user list, also used when mapping users
    /// </summary>
    public bool CheckUsersOnly { get; set; }

    /// <summary>
    /// Indicates if we're using PowerShell to import mail data from a local source to a destination
    /// </summary>
    public bool IsImport { get; set; }
}
