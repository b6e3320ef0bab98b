namespace MelveVia.Web.API.DTO.Response;

/// <summary>
///     Represents the UploadConfigurationConnectionsResponse object.
/// </summary>
public class UploadConfigurationConnectionsResponse
{
    /// <summary>
    ///     Gets or sets the ProjectId.
    /// </summary>
    public Guid ProjectId { get; set; }

    /// <summary>
    ///     Gets or sets the ConfigurationId.
    /// </summary>
    public Guid ConfigurationId { get; set; }

    /// <summary>
    ///     Gets or sets the SourceConnectionId.
    /// </summary>
    public int SourceConnectionId { get; set; }

    /// <summary>
    ///     Gets or sets the DestinationConnectionId.
    /// </summary>
    public int DestinationConnectionId { get; set; }

    /// <summary>
    ///     Gets or sets the ProjectConnectionId.
    /// </summary>
    public int ProjectConnectionId { get; set; }

    /// <summary>
    ///     Gets or sets the GoDirectlyToBatchScreen.
    /// </summary>
    public bool GoDirectlyToBatchScreen { get; set; }

    /// <summary>
    ///     Gets or sets the IsExistingSourceConnection.
    /// </summary>
    public bool IsExistingSourceConnection { get; set; }

    /// <summary>
    ///     Gets or sets the IsExistingDestinationConnection.
    /// </summary>
    public bool IsExistingDestinationConnection { get; set; }
}
