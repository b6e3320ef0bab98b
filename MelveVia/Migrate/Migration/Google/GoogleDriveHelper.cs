/*
 * Decides whether a local file should be converted into a native Google format on upload, and
 * which Google mime type to request. It also derives the Drive folder path that mirrors a file's
 * place under an import folder. ShouldConvert maps the extension to a category through a static
 * table, checks that category's size cap with IsFileSizeAllowedForMimeType, and takes the final
 * answer from the matching configuration switch. IsValidExistingFile separately filters files
 * already on Drive by the email domain of their first owner.
 */
using Google.Apis.Drive.v2.Data;
using NLog;
using System;
using System.Collections.Generic;
using System.IO;
using File = Google.Apis.Drive.v2.Data.File;
#pragma warning disable CS1573

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Source: https://developers.google.com/drive/v2/web/importing#importing_a_file_directly_from_a_url
    /// </summary>
    public static class GoogleDriveHelper
    {
        /// <summary>
        /// Byte caps per Google target type: 52428800 is 50 MiB (50 × 1024 × 1024) for documents,
        /// 104857600 is 100 MiB for spreadsheets and presentations, and 1073741824000 is 1000 GiB.
        /// </summary>
        public const long MAX_SIZE_TEXT = 52428800;
        public const long MAX_SIZE_SPREADSHEET = 104857600;
        public const long MAX_SIZE_PRESENTATION = 104857600;
        public const long MAX_SIZE_OTHER = 1073741824000;

        /// <summary>
        /// Keys are lowercase extensions with the leading dot; the static constructor fills the
        /// table once and later code only reads it.
        /// </summary>
        private static Dictionary<string, DocumentType> extToMeta;

        static GoogleDriveHelper()
        {
            extToMeta = new Dictionary<string, DocumentType>();
            extToMeta[".doc"] = DocumentType.Text;
            extToMeta[".docx"] = DocumentType.Text;
            extToMeta[".html"] = DocumentType.Text;
            extToMeta[".txt"] = DocumentType.Text;
            extToMeta[".rtf"] = DocumentType.Text;
            extToMeta[".xls"] = DocumentType.Spreadsheet;
            extToMeta[".xlsx"] = DocumentType.Spreadsheet;
            extToMeta[".ods"] = DocumentType.Spreadsheet;
            extToMeta[".csv"] = DocumentType.Spreadsheet;
            extToMeta[".tsv"] = DocumentType.Spreadsheet;
            extToMeta[".tsb"] = DocumentType.Spreadsheet;
            extToMeta[".ppt"] = DocumentType.Presentation;
            extToMeta[".pps"] = DocumentType.Presentation;
            extToMeta[".pptx"] = DocumentType.Presentation;
            extToMeta[".wmf"] = DocumentType.Drawing;
            extToMeta[".jpg"] = DocumentType.Ocr;
            extToMeta[".gif"] = DocumentType.Ocr;
            extToMeta[".png"] = DocumentType.Ocr;
            extToMeta[".pdf"] = DocumentType.Ocr;
        }

        /// <summary>
        /// Looks up the extension exactly as given, so the caller must lowercase it first; any
        /// extension not in the table, such as ".zip", falls to Other.
        /// </summary>
        private static DocumentType GetMeta(string ext)
        {
            if (extToMeta.ContainsKey(ext))
            {
                return extToMeta[ext];
            }
            return DocumentType.Other;
        }

        /// <summary>
        /// Returns true only when the file's category is within its size cap and the configuration
        /// enables conversion for that category. googleMimeType is written on every path except a
        /// null or empty extension, where it is left as passed and false is returned. For example
        /// ".PDF" becomes ".pdf", maps to Ocr, sets the document mime type and returns
        /// DocumentsConvertOcr whatever the size.
        /// </summary>
        public static bool ShouldConvert(Core.Configuration configuration, string ext, long byteSize, ref string googleMimeType)
        {
            if (string.IsNullOrEmpty(ext))
            {
                return false;
            }
            // Lowercasing here is what lets GetMeta match ".DOCX" against the ".docx" key.
            ext = ext.ToLowerInvariant();
            bool convert = false;
            DocumentType meta = GetMeta(ext);
            switch (meta)
            {
                case DocumentType.Drawing:
                    {
                        googleMimeType = "application/vnd.google-apps.drawing";
                        convert = configuration.DocumentsConvertDrawing;
                        break;
                    }
                case DocumentType.Ocr:
                    {
                        googleMimeType = "application/vnd.google-apps.document";
                        convert = configuration.DocumentsConvertOcr;
                        break;
                    }
                case DocumentType.Presentation:
                    {
                        // An oversized presentation is not converted; the mime type still falls
                        // back to document but convert stays false. For example a 150 MiB .pptx
                        // exceeds 104857600 and yields false.
                        if (IsFileSizeAllowedForMimeType("application/vnd.google-apps.presentation", byteSize))
                        {
                            googleMimeType = "application/vnd.google-apps.presentation";
                            convert = configuration.DocumentsConvertPresentation;
                        }
                        else
                        {
                            googleMimeType = "application/vnd.google-apps.document";
                        }
                        break;
                    }
                case DocumentType.Spreadsheet:
                    {
                        if (IsFileSizeAllowedForMimeType("application/vnd.google-apps.spreadsheet", byteSize))
                        {
                            googleMimeType = "application/vnd.google-apps.spreadsheet";
                            convert = configuration.DocumentsConvertSpreadsheet;
                        }
                        else
                        {
                            googleMimeType = "application/vnd.google-apps.document";
                        }
                        break;
                    }
                case DocumentType.Text:
                    {
                        // Text keeps the document mime type either way; only convert depends on
                        // the 50 MiB cap.
                        if (IsFileSizeAllowedForMimeType("application/vnd.google-apps.document", byteSize))
                        {
                            googleMimeType = "application/vnd.google-apps.document";
                            convert = configuration.DocumentsConvertText;
                        }
                        else
                        {
                            googleMimeType = "application/vnd.google-apps.document";
                        }
                        break;
                    }
                // Unlisted extensions still get the document mime type but are never converted.
                case DocumentType.Other:
                default:
                    {
                        googleMimeType = "application/vnd.google-apps.document";
                        break;
                    }
            }
            return convert;
        }

        /// <summary>
        /// A size equal to the cap is allowed, since only a strictly larger size fails: 104857600
        /// bytes for a spreadsheet returns true and 104857601 returns false. Any mime type not
        /// listed, drawings included, is always allowed.
        /// </summary>
        public static bool IsFileSizeAllowedForMimeType(string googleMimeType, long byteSize)
        {
            return googleMimeType switch
            {
                "application/vnd.google-apps.document" when byteSize > MAX_SIZE_TEXT => false,
                "application/vnd.google-apps.presentation" when byteSize > MAX_SIZE_PRESENTATION => false,
                "application/vnd.google-apps.spreadsheet" when byteSize > MAX_SIZE_SPREADSHEET => false,
                _ => true
            };
        }

        /// <summary>
        /// Builds a forward-slash path for the file's directory, starting at the import folder's
        /// name, and returns an empty string when that directory does not start with folderPath
        /// (compared case-insensitively). Example: folderPath "C:\Import" and a file in
        /// "C:\Import\Sub\A" give "\Sub\A", then "/Sub/A", then "Import/Sub/A". A file directly in
        /// "C:\Import" gives "", then "/", then "Import/", and finally "Import".
        /// </summary>
        public static string GetUsableFolderName(FileInfo fileInfo, string folderPath)
        {
            string folderName = string.Empty;
            if (fileInfo.DirectoryName.ToLowerInvariant().StartsWith(folderPath.ToLowerInvariant()))
            {
                folderName = fileInfo.DirectoryName.Substring(folderPath.Length);

                // We don't want to create a bunch of empty folders that don't reflect new structure in source folder
                // so if folder is newly created, we'll drop the very first separator and then append folder
                folderName = folderName.Replace('\\', '/');
                if (!folderName.StartsWith("/"))
                {
                    folderName = "/" + folderName;
                }

                // now if our import folder doesn't have any parent, that is it's root folder of the drive, we'll yet again drop the first
                // character as we shouldn't use it for new structure creation, else we'll at least use the folder name
                DirectoryInfo info = new DirectoryInfo(folderPath);
                // A drive root such as "C:\" has no parent, so with folderPath "C:\" a file in
                // "C:\Sub" yields "Sub", without the root's name in front.
                if (info.Parent == null)
                {
                    folderName = folderName.Substring(1);
                }
                else
                {
                    folderName = info.Name + folderName;
                }
                // lastly there is possibility that we don't have anything as folderName, so we need to get at least folder name of our
                // import folder or remove last separator, if it's present
                if (String.IsNullOrEmpty(folderName))
                {
                    // Reached when the file sits directly in a root import folder, so the result
                    // is the root's own directory name.
                    folderName = info.Name;
                }
                else if (folderName.EndsWith("/"))
                {
                    folderName = folderName.Substring(0, folderName.Length - 1);
                }
            }

            return folderName;
        }

        /// <summary>
        /// A null file is rejected and a file with no owner list is accepted. Otherwise only the
        /// first owner's email domain is checked against validDomains. Each rejection or assumption
        /// is logged as a warning.
        /// </summary>
        public static bool IsValidExistingFile(File file, HashSet<string> validDomains, ILogger logger)
        {
            if (file == null)
            {
                logger.Warn("Null file instance passed to {MethodName}. Ignoring.", nameof(IsValidExistingFile));
                return false;
            }
            if (file.Owners == null || file.Owners.Count == 0)
            {
                logger.Warn("Found existing file but unable to check owner, so assuming that it belongs to the destination domain: '{FileTitle}' [{FileId}]", file.Title, file.Id);
                return true;
            }
            string owner = file.Owners[0].EmailAddress;
            if (!validDomains.Contains(Common.StringUtil.GetEmailDomainPart(owner)))
            {
                logger.Warn("Found existing file '{FileTitle}' [{FileId}], using MelveVia Migrate metadata, but is owned by an external user: '{Owner}' so will not be considered.", file.Title, file.Id, owner);
                return false;
            }
            return true;
        }
    }
}
