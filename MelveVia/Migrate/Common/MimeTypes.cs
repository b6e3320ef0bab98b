/*
 * Holds MIME type strings for Office, PDF and Google-hosted formats, plus two helpers that
 * classify or convert them. IsGoogleNativeFile does exact comparisons against five of the
 * vnd.google-apps constants. ToGoogleEquivalentMimeType looks the type up in a case-insensitive
 * Office-to-Google table and returns any unmapped input unchanged. The table and the helpers share
 * no mutable state; the table is filled once when the class is initialised.
 */
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Common
{
    public static class MimeTypes
    {
        /// <summary>
        /// The generic binary MIME type, which carries no format information.
        /// </summary>
        public const string MimeTypeDefault = "application/octet-stream";

        /// <summary>
        /// Office Open XML types; this one, and the Excel and PowerPoint ones below, are also keys
        /// in OfficeMimeTypeMapping.
        /// </summary>
        public const string MimeTypeWordDocument = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";

        public const string MimeTypeExcelDocument = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";

        public const string MimeTypeSvg = "image/svg+xml";

        public const string MimeTypePowerpointDocument = "application/vnd.openxmlformats-officedocument.presentationml.presentation";

        /// <summary>
        /// The JSON form of the script type; IsGoogleNativeFile returns false for it, as it does
        /// for MimeTypeScript.
        /// </summary>
        public const string MimeTypeJsonScript = "application/vnd.google-apps.script+json";

        public const string MimeTypePdf = "application/pdf";

        public const string MimeTypeDataStudioReport = "application/vnd.google-analytics.rap.report";

        /// <summary>
        /// Of this group, IsGoogleNativeFile accepts only Document, Presentation, Drawing,
        /// Spreadsheet and Form; Folder, Script, Shortcut, Site, Map and the rest give false.
        /// </summary>
        public const string MimeTypeFolder = "application/vnd.google-apps.folder";
        public const string MimeTypeDocument = "application/vnd.google-apps.document";
        public const string MimeTypeDrawing = "application/vnd.google-apps.drawing";
        public const string MimeTypePresentation = "application/vnd.google-apps.presentation";
        public const string MimeTypeSpreadsheet = "application/vnd.google-apps.spreadsheet";
        public const string MimeTypeScript = "application/vnd.google-apps.script";
        public const string MimeTypeForm = "application/vnd.google-apps.form";
        public const string MimeTypeMyMap = "application/vnd.google-apps.map";
        public const string MimeTypeThirdPartyShortcut = "application/vnd.google-apps.drive-sdk";
        public const string MimeTypeGoogleSite = "application/vnd.google-apps.site";
        public const string MimeTypeShortcut = "application/vnd.google-apps.shortcut";
        public const string MimeTypeUnknown = "application/vnd.google-apps.unknown";
        public const string MimeTypeFile = "application/vnd.google-apps.file";

        /// <summary>
        /// Keys compare with OrdinalIgnoreCase, so "Application/MSWord" still matches. Every value
        /// is one of three Google types (document, spreadsheet, presentation), so the conversion
        /// never yields a drawing or form type.
        /// </summary>
        private static readonly Dictionary<string, string> OfficeMimeTypeMapping = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            // Word
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.document", "application/vnd.google-apps.document" },       // .docx
            { "application/vnd.openxmlformats-officedocument.wordprocessingml.template", "application/vnd.google-apps.document" },      // .dotx
            { "application/vnd.ms-word.document.macroEnabled.12", "application/vnd.google-apps.document" },       // .docm
            { "application/vnd.ms-word.template.macroEnabled.12", "application/vnd.google-apps.document" },       // .dotm
            { "application/msword", "application/vnd.google-apps.document" },                                      // .doc, .dot
            // Excel
            { "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet", "application/vnd.google-apps.spreadsheet" },    // .xlsx
            { "application/vnd.openxmlformats-officedocument.spreadsheetml.template", "application/vnd.google-apps.spreadsheet" },  // .xltx
            { "application/vnd.ms-excel.sheet.macroEnabled.12", "application/vnd.google-apps.spreadsheet" },                       // .xlsm
            { "application/vnd.ms-excel.sheet.binary.macroEnabled.12", "application/vnd.google-apps.spreadsheet" },                // .xlsb
            { "application/vnd.ms-excel.template.macroEnabled.12", "application/vnd.google-apps.spreadsheet" },                    // .xltm
            { "application/vnd.ms-excel", "application/vnd.google-apps.spreadsheet" },                                              // .xls
            // PowerPoint
            { "application/vnd.openxmlformats-officedocument.presentationml.presentation", "application/vnd.google-apps.presentation" },       // .pptx
            { "application/vnd.openxmlformats-officedocument.presentationml.slideshow", "application/vnd.google-apps.presentation" },          // .ppsx
            { "application/vnd.openxmlformats-officedocument.presentationml.template", "application/vnd.google-apps.presentation" },           // .potx
            { "application/vnd.ms-powerpoint.presentation.macroEnabled.12", "application/vnd.google-apps.presentation" },                      // .pptm
            { "application/vnd.ms-powerpoint.slideshow.macroEnabled.12", "application/vnd.google-apps.presentation" },                         // .ppsm
            { "application/vnd.ms-powerpoint.template.macroEnabled.12", "application/vnd.google-apps.presentation" },                          // .potm
            { "application/vnd.ms-powerpoint", "application/vnd.google-apps.presentation" },                                                    // .ppt, .pps, .pot
        };

        /// <summary>
        /// Identifies if a mime type is a google native mime type or not.
        /// </summary>
        /// <param name="mimeType"></param>
        /// <returns></returns>
        public static bool IsGoogleNativeFile(string mimeType)
        {
            // Exact, case-sensitive comparison, unlike the mapping table; null matches none and
            // gives false. Example: "application/vnd.google-apps.folder" gives false.
            return mimeType == MimeTypeDocument ||
                   mimeType == MimeTypePresentation ||
                   mimeType == MimeTypeDrawing ||
                   mimeType == MimeTypeSpreadsheet ||
                   mimeType == MimeTypeForm;
        }

        /// <summary>
        /// Maps Microsoft Office MIME types to their Google Drive equivalents.
        /// </summary>
        /// <param name="mimeType">The MIME type to convert.</param>
        /// <returns>The Google Drive equivalent MIME type, or the original if no mapping exists.</returns>
        public static string ToGoogleEquivalentMimeType(string mimeType)
        {
            // Null or empty input is handed back as it is; a null key would otherwise make
            // TryGetValue throw.
            if (string.IsNullOrEmpty(mimeType))
                return mimeType;

            // Example: "APPLICATION/VND.MS-EXCEL" matches the .xls key and returns
            // "application/vnd.google-apps.spreadsheet".
            if (OfficeMimeTypeMapping.TryGetValue(mimeType, out var googleMimeType))
                return googleMimeType;

            // Unmapped types pass through, so "application/pdf" stays "application/pdf" and a type
            // that is already Google-native stays itself.
            return mimeType;
        }
    }
}
