namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    using MelveVia.Migrate.Migration.Core;

    /// <summary>
    /// The file rule, apart from the name rules because it reads the engine's document.
    /// </summary>
    public static partial class SharePointOnlineValidation
    {
        /// <summary>
        /// False, with the reason, for a document SharePoint Online cannot hold: one larger than
        /// its largest file.
        /// </summary>
        public static bool IsValidFile(InternalDocument document, Configuration configuration, out string errorMessage)
        {
            errorMessage = string.Empty;

            if (document != null && document.FileSize > MaxFileSize)
            {
                errorMessage = $"The file is {document.FileSize} bytes; SharePoint Online accepts files up to {MaxFileSize} bytes.";
                return false;
            }

            return true;
        }
    }
}
