using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace MelveVia.Migrate.Migration.Google.Import.Spaces
{
    /// <summary>
    /// Validates emoji names according to Google Chat custom emoji requirements.
    /// </summary>
    public static class EmojiNameValidator
    {
        /// <summary>
        /// Requires surrounding colons and lowercase alphanumeric runs joined by single hyphens or
        /// underscores, so doubled or leading/trailing separators already fail here.
        /// </summary>
        private static readonly Regex CustomEmojiRegex = new Regex(
            @"^:[a-z0-9]+(?:[_-][a-z0-9]+)*:$",
            RegexOptions.Compiled
        );

        /// <summary>
        /// Validates if an emoji name is valid according to Google's requirements.
        /// </summary>
        /// <param name="emojiName">The emoji name to validate (should include colons).</param>
        /// <returns>True if valid, false otherwise.</returns>
        public static bool IsValidEmojiName(string emojiName)
        {
            if (string.IsNullOrEmpty(emojiName))
                return false;

            // The 30-character limit includes both colons.
            if (emojiName.Length > 30)
                return false;

            if (!CustomEmojiRegex.IsMatch(emojiName))
                return false;

            // The regex has already guaranteed the colons, so stripping one character from each
            // end is sound.
            var nameWithoutColons = emojiName.Substring(1, emojiName.Length - 2);

            if (nameWithoutColons.Contains("--") ||
                nameWithoutColons.Contains("__") ||
                nameWithoutColons.Contains("_-") ||
                nameWithoutColons.Contains("-_"))
            {
                return false;
            }

            if (nameWithoutColons.StartsWith("-") || nameWithoutColons.StartsWith("_") ||
                nameWithoutColons.EndsWith("-") || nameWithoutColons.EndsWith("_"))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Validates emoji name and returns detailed validation message.
        /// </summary>
        /// <param name="emojiName">The emoji name to validate.</param>
        /// <returns>Error message if invalid, null if valid.</returns>
        public static string? ValidateEmojiNameWithMessage(string emojiName)
        {
            // Checks run in a fixed order so the first failing rule determines the message; keep
            // the order if messages are shown to users.
            if (emojiName == null)
                return "Emoji name cannot be null";

            if (string.IsNullOrEmpty(emojiName))
                return "Emoji name cannot be empty";

            if (emojiName.Length > 30)
                return "Emoji name cannot exceed 30 characters";

            if (!emojiName.StartsWith(":") || !emojiName.EndsWith(":"))
                return "Emoji name must start and end with colons";

            // A name of exactly "::" passes the colon check, so this catches the empty content
            // case before Substring.
            if (emojiName.Length <= 2)
                return "Emoji name must contain content between the colons";

            var nameWithoutColons = emojiName.Substring(1, emojiName.Length - 2);

            // Uppercase is reported separately before the character-set check so it gets its own
            // message.
            if (nameWithoutColons != nameWithoutColons.ToLowerInvariant())
                return "Emoji name must be lowercase";

            if (!Regex.IsMatch(nameWithoutColons, @"^[a-z0-9_-]+$"))
                return "Emoji name can only contain lowercase alphanumeric characters, hyphens, and underscores";

            if (nameWithoutColons.Contains("--") ||
                nameWithoutColons.Contains("__") ||
                nameWithoutColons.Contains("_-") ||
                nameWithoutColons.Contains("-_"))
            {
                return "Hyphens and underscores cannot be used consecutively";
            }

            if (nameWithoutColons.StartsWith("-") || nameWithoutColons.StartsWith("_") ||
                nameWithoutColons.EndsWith("-") || nameWithoutColons.EndsWith("_"))
            {
                return "Emoji name cannot start or end with hyphens or underscores";
            }

            return null;
        }

        /// <summary>
        /// Converts legacy custom emoji format to text emoji format.
        /// </summary>
        /// <param name="text">Text that may contain legacy custom emoji format.</param>
        /// <returns>Text with emoji codes converted to text format.</returns>
        public static string ConvertCustomEmojisToText(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;

            return Regex.Replace(
                text,
                @"<customEmojis/:([^>]+):>",
                match =>
                {
                    var emojiName = match.Groups[1].Value;
                    // Names with characters outside word characters and hyphens are left in their
                    // original form.
                    if (Regex.IsMatch(emojiName, @"^[\w-]+$"))
                    {
                        return $":{emojiName}:";
                    }
                    return match.Value;
                }
            );
        }
    }
}
