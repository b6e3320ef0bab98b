/*
 * Classifies a Graph DriveItem as a Word, Excel or PowerPoint file, or as None, using two static
 * lookup tables that ignore case. Detect tries the item's MIME type first and falls back to the
 * extension of its name only when the MIME type is empty or not in the table, so a known MIME type
 * wins even if the extension disagrees. Both tables are built once and only read afterwards, and
 * CSV counts as Excel in each.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Graph.Models;

namespace MelveVia.Migrate.Migration.Microsoft.Office365LinkParser
{
    /// <summary>
    /// Keeps no per-call state: Detect only reads the two readonly tables, so callers share nothing
    /// that changes.
    /// </summary>
    public static class OfficeFileTypeDetector
    {
        // Map of known MIME types → OfficeFileType. Anything else falls back to extension heuristics.
        private static readonly IReadOnlyDictionary<string, OfficeFileType> _mimeMap =
            new Dictionary<string, OfficeFileType>(StringComparer.OrdinalIgnoreCase)
            {
                ["application/vnd.openxmlformats-officedocument.wordprocessingml.document"] = OfficeFileType.Word,
                ["application/vnd.openxmlformats-officedocument.wordprocessingml.template"] = OfficeFileType.Word,
                ["application/msword"] = OfficeFileType.Word,
                ["application/vnd.ms-word"] = OfficeFileType.Word,
                ["application/vnd.ms-word.document.macroEnabled.12"] = OfficeFileType.Word,

                ["application/vnd.openxmlformats-officedocument.spreadsheetml.sheet"] = OfficeFileType.Excel,
                ["application/vnd.openxmlformats-officedocument.spreadsheetml.template"] = OfficeFileType.Excel,
                ["application/msexcel"] = OfficeFileType.Excel,
                ["application/vnd.ms-excel"] = OfficeFileType.Excel,
                ["application/vnd.ms-excel.sheet.macroEnabled.12"] = OfficeFileType.Excel,
                ["text/csv"] = OfficeFileType.Excel,

                ["application/vnd.openxmlformats-officedocument.presentationml.presentation"] = OfficeFileType.PowerPoint,
                ["application/vnd.openxmlformats-officedocument.presentationml.template"] = OfficeFileType.PowerPoint,
                ["application/vnd.openxmlformats-officedocument.presentationml.slideshow"] = OfficeFileType.PowerPoint,
                ["application/mspowerpoint"] = OfficeFileType.PowerPoint,
                ["application/vnd.ms-powerpoint"] = OfficeFileType.PowerPoint,
                ["application/vnd.ms-powerpoint.presentation.macroEnabled.12"] = OfficeFileType.PowerPoint,
                ["application/vnd.ms-powerpoint.slideshow.macroEnabled.12"] = OfficeFileType.PowerPoint,
            };

        /// <summary>
        /// Keys include the leading dot because Path.GetExtension returns it; for example
        /// "Report.XLSX" gives ".XLSX", which matches ".xlsx" through the ignore-case comparer and
        /// yields Excel.
        /// </summary>
        private static readonly IReadOnlyDictionary<string, OfficeFileType> _extMap =
            new Dictionary<string, OfficeFileType>(StringComparer.OrdinalIgnoreCase)
            {
                [".doc"] = OfficeFileType.Word,
                [".docx"] = OfficeFileType.Word,
                [".docm"] = OfficeFileType.Word,
                [".dot"] = OfficeFileType.Word,
                [".dotx"] = OfficeFileType.Word,
                [".dotm"] = OfficeFileType.Word,

                [".xls"] = OfficeFileType.Excel,
                [".xlsx"] = OfficeFileType.Excel,
                [".xlsm"] = OfficeFileType.Excel,
                [".xlsb"] = OfficeFileType.Excel,
                [".xlt"] = OfficeFileType.Excel,
                [".xltx"] = OfficeFileType.Excel,
                [".csv"] = OfficeFileType.Excel,

                [".ppt"] = OfficeFileType.PowerPoint,
                [".pptx"] = OfficeFileType.PowerPoint,
                [".pptm"] = OfficeFileType.PowerPoint,
                [".pps"] = OfficeFileType.PowerPoint,
                [".ppsx"] = OfficeFileType.PowerPoint,
                [".ppsm"] = OfficeFileType.PowerPoint,
                [".pot"] = OfficeFileType.PowerPoint,
                [".potx"] = OfficeFileType.PowerPoint,
                [".potm"] = OfficeFileType.PowerPoint,
            };

        /// <summary>
        /// Detects the specific type of office file based on the provided DriveItem metadata.
        /// </summary>
        /// <param name="item">The DriveItem whose MIME type and file extension are inspected to determine the document type. Cannot be
        /// null.</param>
        /// <returns>An <see cref="OfficeFileType"/> value indicating the detected type: <see cref="OfficeFileType.Word"/> for
        /// Word documents, <see cref="OfficeFileType.Excel"/> for Excel spreadsheets, <see
        /// cref="OfficeFileType.PowerPoint"/> for PowerPoint presentations, or <see cref="OfficeFileType.None"/> if the
        /// file is not a recognized Office document.</returns>
        public static OfficeFileType Detect(DriveItem item)
        {
            // A null item and an item with no File facet, such as a folder, both return None
            // before either table is consulted.
            if (item?.File == null) return OfficeFileType.None;

            var mime = item.File.MimeType;
            // The emptiness check also keeps a null MIME type away from TryGetValue, which throws
            // on a null key; a type not in the table, such as "application/pdf", falls through to
            // the extension check.
            if (!string.IsNullOrEmpty(mime) && _mimeMap.TryGetValue(mime, out var byMime)) return byMime;

            // A null name becomes empty and so gives an empty extension, as does a name with no
            // dot like "notes"; "archive.tar.docx" gives ".docx" because only the last dot counts.
            var extension = Path.GetExtension(item.Name ?? string.Empty);
            if (!string.IsNullOrEmpty(extension) && _extMap.TryGetValue(extension, out var byExt)) return byExt;

            // Reached when neither table matches, for example a file named "photo.png" with MIME
            // type "image/png".
            return OfficeFileType.None;
        }
    }
}
