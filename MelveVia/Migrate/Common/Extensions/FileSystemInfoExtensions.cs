namespace MelveVia.Migrate.Common.Extensions;

public static class FileSystemInfoExtensions
{
    private static NLog.Logger _logger = NLog.LogManager.GetLogger("FileSystemInfoExtensions");

    /// <summary>
    ///     Handles possible issue where the directory or file is at the root and the fullname ends with the separator character.
    /// </summary>
    /// <param name="fi">The one to handle this operation</param>
    /// <returns>The name of the directory without any path immediately proceeding it</returns>
    public static string GetName(this FileSystemInfo fi)
    {
        string result = string.Empty;

        // Any failure is logged and swallowed; the caller then gets an empty string, or the
        // untrimmed name if the failure came after it was read.
        try
        {
            result = fi.Name;

            // A root such as "C:\" can report "." as its Name, so the full name is used and then
            // trimmed. Example: "C:\" gives "C".
            if (fi is { Name: ".", FullName: not null } && fi.FullName.Contains(Path.VolumeSeparatorChar))
            {
                result = fi.FullName;
            }

            result = result.Trim(Path.VolumeSeparatorChar, '\\');
        }
        catch (Exception e)
        {
            _logger.Error(e, "Error while trying to resolve item name");
        }

        return result;
    }
}
