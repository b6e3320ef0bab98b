namespace ObbeNo.Domain.ConfigurationManagment;

/// <summary>
/// Takes a batch's configuration file (the engine's configuration, as the desktop tool saves it)
/// into a project: its source and destination connections, the batch and its items.
/// </summary>
public interface IConfigurationUploader
{
    bool UploadConfiguration(string configurationName, string configurationFilePath, bool createNewProject,
        out UploadConfigurationErrorCode? errorCode, out UploadConfigurationResult? result);
}

public enum UploadConfigurationErrorCode
{
    /// <summary>The file is no configuration.</summary>
    InvalidConfiguration,
    /// <summary>A new project was asked for, and every name it could take is in use.</summary>
    AllProjectsExist,
    /// <summary>No project of the customer is licensed for the configuration's destination domain.</summary>
    NoProjectHasLicensing
}

public class UploadConfigurationResult
{
    public Guid ProjectId { get; set; }
    public Guid ConfigurationId { get; set; }
    public int SourceConnectionId { get; set; }
    public int DestinationConnectionId { get; set; }
    public int ProjectConnectionId { get; set; }
    public bool GoDirectlyToBatchScreen { get; set; }
    public bool IsExistingSourceConnection { get; set; }
    public bool IsExistingDestinationConnection { get; set; }
}
