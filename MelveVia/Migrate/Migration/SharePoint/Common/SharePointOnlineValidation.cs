namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using System;
    using System.Globalization;
    using System.Linq;

    /// <summary>
    /// SharePoint Online's rules for the names of files, folders and libraries, and for the files
    /// it accepts: the characters it refuses become underscores, reserved names get an underscore
    /// appended, and names may not begin or end with a space or end with a period.
    /// </summary>
    public static partial class SharePointOnlineValidation
    {
        /// <summary>
        /// The largest file SharePoint Online accepts: 250 GB.
        /// </summary>
        public const long MaxFileSize = 250L * 1024 * 1024 * 1024;

        /// <summary>
        /// Characters SharePoint Online refuses anywhere in a file or folder name.
        /// </summary>
        public static readonly char[] SpecialChars = { '"', '*', ':', '<', '>', '?', '/', '\\', '|' };

        /// <summary>
        /// Names SharePoint Online refuses for a file or folder, compared without regard to case.
        /// </summary>
        private static readonly string[] ReservedNames =
            new[] { ".lock", "CON", "PRN", "AUX", "NUL", "desktop.ini" }
                .Concat(Enumerable.Range(0, 10).Select(i => "COM" + i))
                .Concat(Enumerable.Range(0, 10).Select(i => "LPT" + i))
                .ToArray();

        /// <summary>
        /// The folder name a library keeps for its forms, which no folder at the library's root may
        /// take.
        /// </summary>
        private const string FormsFolderName = "Forms";

        /// <summary>
        /// Makes one folder or library name acceptable: refused characters become underscores, a
        /// reserved name gets an underscore appended, leading and trailing spaces go and trailing
        /// periods become underscores. A name left empty becomes a single underscore.
        /// </summary>
        public static string ValidateFolder(string item)
        {
            if (item == null)
            {
                return null;
            }

            var name = SpecialChars.Aggregate(item, (current, c) => current.Replace(c.ToString(CultureInfo.InvariantCulture), "_"));
            name = SharePointReservedStrings(name.Trim());

            var trailingPeriods = name.Length - name.TrimEnd('.').Length;
            name = name.TrimEnd('.') + new string('_', trailingPeriods);

            // "_" is PathValidator.EmptySegmentPlaceholder, the engine's stand-in for an empty segment.
            return name.Length == 0 ? "_" : name;
        }

        /// <summary>
        /// A path whose first folder, at the library's root, is the library's forms folder gets
        /// that folder renamed with an underscore; the path keeps its leading separator.
        /// </summary>
        public static string ValidateFirstFolder(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return path;
            }

            var separator = path.StartsWith("\\") ? '\\' : '/';
            var trimmed = path.TrimStart(separator);
            var end = trimmed.IndexOf(separator);
            var firstFolder = end < 0 ? trimmed : trimmed.Substring(0, end);

            if (!FormsFolderName.Equals(firstFolder, StringComparison.OrdinalIgnoreCase))
            {
                return path;
            }

            return path.Substring(0, path.Length - trimmed.Length) + firstFolder + "_" + trimmed.Substring(firstFolder.Length);
        }

        /// <summary>
        /// A reserved name gets an underscore appended; "_vti_", which SharePoint keeps for itself,
        /// loses its last underscore, and a leading "~$" becomes "_$".
        /// </summary>
        public static string SharePointReservedStrings(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }

            if (ReservedNames.Any(reserved => reserved.Equals(name, StringComparison.OrdinalIgnoreCase)))
            {
                name += "_";
            }

            name = name.Replace("_vti_", "_vti", StringComparison.OrdinalIgnoreCase);

            if (name.StartsWith("~$", StringComparison.Ordinal))
            {
                name = "_" + name.Substring(1);
            }

            return name;
        }
    }
}
