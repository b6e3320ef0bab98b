namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// Maps file extensions (with their dot, such as ".pdf") to MIME types through ASP.NET Core's
    /// table, and MIME types to extensions through MimeKit's. An unknown extension or type gives null.
    /// </summary>
    public static class MimeTypeLookup
    {
        private static readonly Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider ContentTypes = new();

        public static string GetMimeTypeForExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }

            string fileName = extension.StartsWith(".") ? "file" + extension : "file." + extension;
            return ContentTypes.TryGetContentType(fileName, out string mimeType) ? mimeType : null;
        }

        public static string GetExtensionForMimeType(string mimeType)
        {
            if (string.IsNullOrEmpty(mimeType))
            {
                return null;
            }

            return MimeKit.MimeTypes.TryGetExtension(mimeType, out string extension) ? extension : null;
        }
    }
}
