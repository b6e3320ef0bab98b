using ObbeNo.Domain.Connections.ParameterModels;

namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Keeps the files of platform connections (key, certificate and configuration files): a file is
/// uploaded to the temporary folder first (a path relative to it), then stored with the connection
/// under the name of the Configuration property that will hold its path.
/// </summary>
public interface IPlatformConnectionFilesManager
{
    /// <summary>
    /// The size in bytes of the connection's stored file; null when it has none.
    /// </summary>
    long? GetConnectionFileSize(int connectionId);

    /// <summary>
    /// The uploaded file at the path; null when there is none.
    /// </summary>
    FileInfo? GetUploadedPlatformConnectionFileInfo(string filePath);

    /// <summary>
    /// The account a JSON key file names; null when the uploaded file is missing or no such key.
    /// </summary>
    JsonFileDataParams? GetParsedJsonFileDataParams(string filePath);

    /// <summary>
    /// Stores the uploaded file as the connection's file named <paramref name="mappedFilePath"/>;
    /// when no file is uploaded at the path, the stored one stays.
    /// </summary>
    void UpdatePlatformConnectionFile(string filePath, int connectionId, string mappedFilePath);

    /// <summary>
    /// As <see cref="UpdatePlatformConnectionFile"/>, for a file that must hold JSON.
    /// </summary>
    void UpdatePlatformConnectionFileJson(string filePath, int connectionId, string mappedFilePath);

    /// <summary>
    /// Removes the connection's file of that name.
    /// </summary>
    void RemovePlatformConnectionFile(int connectionId, string mappedFilePath);
}
