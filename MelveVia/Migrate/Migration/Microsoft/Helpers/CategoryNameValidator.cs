using System;
using NLog;

namespace MelveVia.Migrate.Migration.Microsoft.Helpers
{
    /// <summary>
    ///     Validates and sanitizes Outlook category names before sending to Microsoft Graph API
    /// </summary>
    public static class CategoryNameValidator
    {
        private static readonly Logger Logger = LogManager.GetLogger("MelveVia.Exchange.Migration.Microsoft.Helpers.CategoryNameValidator");

        /// <summary>
        ///     Characters reserved below the base length limit.
        /// </summary>
        private static readonly int MaxFilenameBuffer = 16;
        
        /// <summary>
        ///     Maximum length used for category names sent to Microsoft Graph API (outlookCategory.displayName)
        /// </summary>
        public static readonly int MaxCategoryNameLength = 225 - MaxFilenameBuffer;  // 209 characters max

        /// <summary>
        ///     Validates and sanitizes a category name for Microsoft Graph API compatibility
        ///     - Trims whitespace
        ///     - Enforces maximum length limit
        ///     - Logs warnings for truncated names
        /// </summary>
        /// <param name="categoryName">The category name to validate</param>
        /// <param name="logger">Optional logger to use (defaults to static logger)</param>
        /// <returns>Sanitized category name or null if empty/null</returns>
        public static string ValidateAndSanitize(string categoryName, ILogger logger = null)
        {
            // A null logger falls back to the class's static logger, so the warning below always
            // has a target.
            logger = logger ?? Logger;

            // Whitespace-only names count as empty and return null, never an empty string.
            if (string.IsNullOrWhiteSpace(categoryName))
            {
                return null;
            }

            // Trim leading and trailing whitespace
            categoryName = categoryName.Trim();

            // Fix Long Category Names
            if (categoryName.Length > MaxCategoryNameLength)
            {
                var originalLength = categoryName.Length;
                // Keeps the first 209 characters; for example, a 250-character name loses its last
                // 41.
                var truncatedName = categoryName.Substring(0, MaxCategoryNameLength);
                
                logger.Warn("Category name exceeds Microsoft Graph API safe limit of {0} characters ({1} chars total). " +
                           "Original: '{2}' -> Truncated to: '{3}'", 
                    MaxCategoryNameLength, originalLength, categoryName, truncatedName);
                
                categoryName = truncatedName;
            }

            return categoryName;
        }

        /// <summary>
        ///     Validates a category name and replaces forward slashes
        ///     Performs all validation from ValidateAndSanitize
        /// </summary>
        /// <param name="categoryName">The category name to validate and encode</param>
        /// <param name="logger">Optional logger to use (defaults to static logger)</param>
        /// <returns>Sanitized category name with forward slashes replaced by underscores, or null if empty</returns>
        public static string ValidateAndEncode(string categoryName, ILogger logger = null)
        {
            // First validate and sanitize
            var sanitized = ValidateAndSanitize(categoryName, logger);
            
            // Null from ValidateAndSanitize passes straight through, so callers get null for blank
            // input here too.
            if (string.IsNullOrEmpty(sanitized))
            {
                return null;
            }

            // Replace forward slashes
            return sanitized.Replace('/', '_');
        }
    }
}
