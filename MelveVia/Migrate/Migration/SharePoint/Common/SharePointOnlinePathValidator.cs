namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using System;
    using System.Globalization;

    using MelveVia.Migrate.Common;
    using MelveVia.Migrate.Migration.Core;

    /// <summary>
    /// Handles invalid file and folder names by replacing invalid object names always.
    ///
    /// Replaces spaces and other invalid object name characters alone, works across folder items.
    /// Doesn't check for max paths.
    /// This is safe and better to repeat the process when new values added to sqlite.
    ///
    /// </summary>
    /// <filterpriority>2</filterpriority>
    public class SharePointOnlinePathValidator : PathValidator, ISharePointOnlinePathValidator
    {
        /// <summary>
        /// The lock object
        /// </summary>
        private static readonly object LockObject = new object();

        /// <summary>
        /// The file name lookup.
        /// </summary>
        private readonly SqliteBackedDictionary<object> fileNameLookup;

        /// <summary>
        /// Initializes a new instance of the <see cref="SharePointOnlinePathValidator" /> class.
        /// Creates a sqlite cache to store destination files and check existing in every folder
        /// </summary>
        /// <param name="configuration">
        /// The configuration.
        /// </param>
        /// <param name="userId">
        /// The user Id.
        /// </param>
        public SharePointOnlinePathValidator(Configuration configuration, string userId)
            : base(configuration, userId)
        {
            this.fileNameLookup = new SqliteBackedDictionary<object>(configuration, userId, nameof(this.fileNameLookup));
        }

        /// <summary>
        /// Validates folders/document library names including the parent folder. Implemented in derived classes for an endpoint.
        /// </summary>
        /// <param name="item">
        /// The item.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public override string ValidateItem(string item)
        {
            return SharePointOnlineValidation.ValidateFolder(item);
        }

        /// <summary>
        /// Validate a path allowed by SharePoint ability to write to a path or match filters
        /// </summary>
        /// <param name="path">The path to validate</param>
        /// <returns>The <see cref="string"/> returns the validated path.</returns>
        public string ValidPath(string path)
        {
            ThrowIf.Argument.IsNull(path, nameof(path));

            // Add the leading separator when required.
            if (!path.StartsWith("\\"))
            {
                path = "\\" + path;
            }

            path = SharePointOnlineValidation.ValidateFirstFolder(path);

            // Main check path filter will check the inclusion of the include of the temporary path 
            path = this.ValidatePath(path, true);

            return path;
        }

        /// <summary>
        /// Validates a file name using approved SharePoint Online file name
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <param name="path">
        /// The path.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        public string ValidFile(string fileName, string path)
        {
            // Replace Control Characters and non-breaking spaces.
            // This only is the problematic name live file name, exclude the folder so won't overlap exported folder names
            if (fileName.Length > 0)
            {
                // The extension is split off first so cleaning the name never changes it.
                var extension = StringUtil.GetExtensionSafe(fileName).Trim();

                // Attachments can manipulation containers in drafts without extension   
                fileName = fileName.GetFileNameWithoutExtensionSafe().RemoveInvalidFileFolderNameChars()
                    .RemoveCharacterLiterals()
                    .ReplaceNonPrintableCharacters('_');
                // When the name part cleans away to nothing, the extension becomes the name, so
                // ".txt" stays a usable name instead of empty.
                if (string.IsNullOrEmpty(fileName) && !string.IsNullOrEmpty(extension))
                {
                    fileName = extension;
                    extension = string.Empty;
                }

                fileName = fileName?.Trim();

                // An empty fileName skips cleaning and lookup and is returned as is; a null
                // fileName throws on Length.
                fileName = this.UpdateFileNameLookup(fileName + extension, path);
            }

            return fileName;
        }

        /// <summary>
        /// The update file name lookup.
        /// </summary>
        /// <param name="fileName">
        /// The file name.
        /// </param>
        /// <param name="folderPath">
        /// The folder path.
        /// </param>
        /// <returns>
        /// The <see cref="string"/>.
        /// </returns>
        private string UpdateFileNameLookup(string fileName, string folderPath)
        {
            // Use a small string copy with the sqlite and alter the subject
            string fileNameTemp = fileName;
            string extension = StringUtil.GetExtensionSafe(fileName);

            // Separate name and extension
            fileName = fileName.GetFileNameWithoutExtensionSafe();
            // Only the name part goes through reserved-string and special-character replacement;
            // the extension is added back unchanged.
            fileName = SharePointOnlineValidation.SharePointReservedStrings(fileName);

            // Any non terminating special characters can remove from middle
            Array.ForEach(SharePointOnlineValidation.SpecialChars, value => fileName = fileName.Replace(value.ToString(CultureInfo.InvariantCulture), "_"));
            fileName = fileName.TrimEnd();

            // SharePoint is case insensitive, any duplicate name as is would be identical so name has to change
            // Cache is used always, so can run data again with larger max path.
            var value = folderPath + "\\" + fileNameTemp;

            // A static lock guards the lookup across all instances, so the check and add stay
            // atomic when validators run in parallel.
            lock (LockObject)
            {
                if (!this.fileNameLookup.ContainsKey(folderPath + "\\" + fileName + extension))
                {
                    this.fileNameLookup.Add(folderPath + "\\" + fileName + extension, value);
                }
                else
                {
                    // Underscores are appended until the name is free, e.g. a second "a.txt" in
                    // one folder becomes "a_.txt" and a third "a__.txt".
                    while (this.fileNameLookup.ContainsKey(folderPath + "\\" + fileName + extension)
                        && !value.Equals(this.fileNameLookup[folderPath + "\\" + fileName + extension]))
                    {
                        fileName = fileName + "_";
                    }

                    if (!this.fileNameLookup.ContainsKey(folderPath + "\\" + fileName + extension))
                    {
                        this.fileNameLookup.Add(folderPath + "\\" + fileName + extension, value);
                    }
                }
            }

            return fileName + extension;
        }

        /// <summary>
        /// Disposes or clears all used resources
        /// </summary>
        public void Clear()
        {
            // The base resources are released first, then the lookup is disposed under the same
            // lock used when adding names.
            this.Dispose();
            lock (LockObject)
            {
                SqliteBackedDictionaryHelper.DisposeSqliteBackedDictionary(this.fileNameLookup, nameof(this.fileNameLookup));
            }
        }

        void ISharePointOnlinePathValidator.PathExistsInDestination(string path)
        {
            this.PathExistsInDestination(path);
        }
    }
}
