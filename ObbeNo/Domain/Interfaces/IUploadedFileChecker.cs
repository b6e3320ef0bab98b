namespace ObbeNo.Domain.Interfaces;

/// <summary>
/// Checks a file that a user uploaded before the web API keeps it.
/// </summary>
public interface IUploadedFileChecker
{
    /// <summary>
    /// Whether the file, uploaded under <paramref name="fileName"/>, is of a kind the request
    /// accepts (<paramref name="accept"/>: extensions such as ".csv" or ".json,.p12"); a JSON key
    /// for a platform must be that platform's kind of key. Otherwise the reason.
    /// </summary>
    bool GetFileStatus(string filePath, string fileName, string accept, string? platform, out string invalidReason);

    /// <summary>
    /// Whether the stored file has content.
    /// </summary>
    bool Verify(string filePath);
}
