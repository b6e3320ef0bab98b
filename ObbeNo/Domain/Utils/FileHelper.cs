using MelveVia.Migrate.Common;

namespace ObbeNo.Domain.Utils;

/// <summary>
/// Resolves paths that requests give relative to a folder of the storage location.
/// </summary>
public static class FileHelper
{
    /// <summary>
    /// The full path of <paramref name="relativePath"/> inside <paramref name="baseFolder"/>;
    /// throws InvalidDataValueException when the path leads out of the folder.
    /// </summary>
    public static string GetSafeFullPath(string baseFolder, string relativePath)
    {
        ThrowIf.Argument.IsEmpty(baseFolder, nameof(baseFolder));
        ThrowIf.Argument.IsNull(relativePath, nameof(relativePath));

        var root = Path.GetFullPath(baseFolder);
        var fullPath = Path.GetFullPath(Path.Combine(root, relativePath));
        var rootWithSeparator = root.EndsWith(Path.DirectorySeparatorChar) ? root : root + Path.DirectorySeparatorChar;
        if (!fullPath.StartsWith(rootWithSeparator, StringComparison.Ordinal))
        {
            throw new InvalidDataValueException($"The path '{relativePath}' is not inside the upload folder.");
        }

        return fullPath;
    }
}
