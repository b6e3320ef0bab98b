namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Keeps the files of batches (domain replacement lists, report images and other uploads).
/// </summary>
public interface IConfigurationFilesManager
{
    /// <summary>
    /// Keeps the uploaded file at <paramref name="filePath"/> (relative to the upload folder) as
    /// the current batch's file <paramref name="name"/>; when no file is uploaded there, the kept
    /// one stays. With <paramref name="removeUpload"/>, the upload is deleted once kept.
    /// </summary>
    void UpdateConfigurationFile(string filePath, string name, bool removeUpload);
}
