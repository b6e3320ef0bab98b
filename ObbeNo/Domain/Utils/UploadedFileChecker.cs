/*
 * Checks an uploaded file first by the extension of its given name, then, for a JSON key tied to a
 * platform, by reading the stored file at filePath; Verify separately tells whether that stored
 * file exists and has content.
 */
using System.Text.Json;
using ObbeNo.Domain.Interfaces;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// Accepts an uploaded file when its extension is one the request names; a JSON key uploaded
/// for Google must be a service account key (with its client_email), one for Box a Box app
/// configuration (boxAppSettings).
/// </summary>
public class UploadedFileChecker : IUploadedFileChecker
{
    private const string JsonExtension = ".json";

    public bool GetFileStatus(string filePath, string fileName, string accept, string? platform, out string invalidReason)
    {
        ArgumentException.ThrowIfNullOrEmpty(filePath);
        ArgumentException.ThrowIfNullOrEmpty(accept);

        var extension = Path.GetExtension(fileName ?? string.Empty);
        // An accept of "json; .p12" yields ".json" and ".p12". A name with no extension gives an
        // empty extension, which matches nothing because empty entries are dropped.
        var accepted = accept.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries)
            .Select(a => a.StartsWith('.') ? a : "." + a);
        if (!accepted.Contains(extension, StringComparer.OrdinalIgnoreCase))
        {
            invalidReason = $"Files of type '{extension}' are not accepted here; accepted: {accept}.";
            return false;
        }

        if (string.Equals(extension, JsonExtension, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrEmpty(platform))
        {
            // Any platform containing "box" in any case, such as "Box", needs boxAppSettings;
            // every other non-empty platform needs client_email.
            var requiredProperty = platform.Contains("box", StringComparison.OrdinalIgnoreCase) ? "boxAppSettings" : "client_email";
            if (!HasProperty(filePath, requiredProperty))
            {
                invalidReason = $"The file is no {platform} key: it has no '{requiredProperty}'.";
                return false;
            }
        }

        invalidReason = string.Empty;
        return true;
    }

    public bool Verify(string filePath)
    {
        var fileInfo = new FileInfo(filePath);
        return fileInfo.Exists && fileInfo.Length > 0;
    }

    private static bool HasProperty(string filePath, string propertyName)
    {
        try
        {
            using var document = JsonDocument.Parse(File.ReadAllBytes(filePath));
            // The property must sit on the root object, so a file whose root is an array fails.
            // Unparseable JSON counts as a missing property, but file read errors are not caught
            // and reach the caller.
            return document.RootElement.ValueKind == JsonValueKind.Object && document.RootElement.TryGetProperty(propertyName, out _);
        }
        catch (JsonException)
        {
            return false;
        }
    }
}
