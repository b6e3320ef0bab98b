using Chilkat;
using MelveVia.Migrate.Common;
using NLog;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    public static class MessageIdHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(MessageIdHelper));
        #region RFC 5322 Character Validation Sets

        /// <summary>
        /// ASCII characters valid in atext (RFC 5322 Section 3.2.3)
        /// </summary>
        private static readonly HashSet<char> _atextAsciiChars = new HashSet<char>(
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.!#$%&'*+-/=?^_`{|}~");

        /// <summary>
        /// ASCII characters valid in domain (RFC 5322)
        /// </summary>
        private static readonly HashSet<char> _domainAsciiChars = new HashSet<char>(
            "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789.-");

        #endregion

        #region ID Generation Methods

        /// <summary>
        /// The id is the hex MD5 of all header values concatenated in order, followed by the header
        /// count; for example 5 headers give "&lt;hash&gt;_5". The same headers in the same order
        /// always give the same id.
        /// </summary>
        public static string AutoGenerateId(IInternalMailMessage message)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < message.NumHeaderFields; i++)
            {
                builder.Append(message.GetHeaderFieldValue(i));
            }
            return $"{StringUtil.MD5(builder.ToString(), true)}_{message.NumHeaderFields}";
        }

        public static string AutoGenerateId(Email message)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < message.NumHeaderFields; i++)
            {
                builder.Append(message.GetHeaderFieldValue(i));
            }
            return $"{StringUtil.MD5(builder.ToString(), true)}_{message.NumHeaderFields}";
        }

        /// <summary>
        /// Here header names do not enter the hash and values follow dictionary order, so the
        /// result can differ from the two overloads above for the same message.
        /// </summary>
        public static string AutoGenerateId(Dictionary<string, List<string>> allHeaders)
        {
            var builder = new StringBuilder();
            foreach (var headerValues in allHeaders.Values)
            {
                builder.Append(string.Concat(headerValues));
            }
            return $"{StringUtil.MD5(builder.ToString(), true)}_{allHeaders.Count}";
        }

        /// <summary>
        /// Gets the message type name for ID generation based on whether it's chat or email.
        /// </summary>
        /// <param name="isChat">True if the message is a chat message.</param>
        /// <returns>"chats" for chat messages, "messages" for email messages.</returns>
        public static string GetMessageTypeName(bool isChat)
        {
            return isChat ? "chats" : "messages";
        }

        /// <summary>
        /// Adds only the missing bracket, so "&lt;abc" becomes "&lt;abc&gt;" and "abc" becomes
        /// "&lt;abc&gt;"; null or empty is returned unchanged.
        /// </summary>
        public static string WrapInAngleBrackets(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                return messageId;
            }

            var sb = new StringBuilder();
            if (!messageId.StartsWith(MIG.ANGLE_BRACKET_LEFT))
            {
                sb.Append('<');
            }
            sb.Append(messageId);
            if (!messageId.EndsWith(MIG.ANGLE_BRACKET_RIGHT))
            {
                sb.Append('>');
            }
            return sb.ToString();
        }

        /// <summary>
        /// Used when no suitable module part source value has been found (like with "mock2" slave connector clients)
        /// </summary>
        public static string AutoGenerateId()
        {
            // Thirty-two hex digits with a "-003" suffix, different on every call, so it cannot be
            // used to detect duplicates.
            return Guid.NewGuid().ToString().Replace("-", string.Empty) + "-003";
        }

        /// <summary>
        /// Checks if a message ID is RFC 5322 compliant.
        /// </summary>
        /// <param name="messageId">The message ID to validate.</param>
        /// <returns>True if the message ID is RFC 5322 compliant.</returns>
        public static bool IsRfc5322Compliant(string messageId)
        {
            if (string.IsNullOrWhiteSpace(messageId))
            {
                return false;
            }

            // Remove angle brackets if present
            var cleanId = StripAngleBrackets(messageId);

            // Check basic structure: local@domain
            var atIndex = cleanId.LastIndexOf('@');
            // An id with no '@', or with '@' as its first character, is checked as a local part
            // alone, so ids without a domain can still pass.
            if (atIndex < 1)
            {
                return IsValidLocalPart(cleanId); // No domain part is allowed
            }

            // The split uses the last '@', so any earlier '@' stays in the local part and fails
            // the atext check.
            var localPart = cleanId.Substring(0, atIndex);
            var domain = cleanId.Substring(atIndex + 1);

            return IsValidLocalPart(localPart) && IsValidDomain(domain);
        }

        /// <summary>
        /// Validates if a character is valid in atext (RFC 5322 Section 3.2.3).
        /// </summary>
        /// <param name="c">The character to validate.</param>
        /// <returns>True if the character is valid in atext.</returns>
        public static bool IsValidAtextCharacter(char c)
        {
            // The set already contains '.', so the extra test never changes the result.
            return _atextAsciiChars.Contains(c) || c == '.';
        }

        /// <summary>
        /// Validates if a character is valid in a domain part (RFC 5322).
        /// </summary>
        /// <param name="c">The character to validate.</param>
        /// <returns>True if the character is valid in a domain part.</returns>
        public static bool IsValidDomainCharacter(char c)
        {
            return _domainAsciiChars.Contains(c);
        }

        /// <summary>
        /// Checks if a domain has a valid TLD (contains at least one dot).
        /// </summary>
        /// <param name="domain">The domain to validate.</param>
        /// <returns>True if the domain has a valid TLD.</returns>
        public static bool HasValidTld(string domain)
        {
            // Any dot counts, so "a." or ".a" passes this check.
            return !string.IsNullOrEmpty(domain) && domain.Contains(".");
        }

        /// <summary>
        /// Gets the invalid characters in a message ID.
        /// </summary>
        /// <param name="messageId">The message ID to analyze.</param>
        /// <returns>Set of invalid characters found.</returns>
        public static HashSet<char> GetInvalidCharacters(string messageId)
        {
            // Only local-part characters are reported; invalid domain characters are not
            // collected.
            var invalidChars = new HashSet<char>();
            if (string.IsNullOrEmpty(messageId))
            {
                return invalidChars;
            }

            var cleanId = StripAngleBrackets(messageId);
            var atIndex = cleanId.LastIndexOf('@');
            var localPart = atIndex > 0 ? cleanId.Substring(0, atIndex) : cleanId;

            foreach (var c in localPart)
            {
                if (!IsValidAtextCharacter(c))
                {
                    invalidChars.Add(c);
                }
            }

            return invalidChars;
        }

        /// <summary>
        /// Sanitizes a message ID by replacing invalid characters with hyphens.
        /// </summary>
        /// <param name="localPart">The local part of the message ID.</param>
        /// <param name="wasSanitized">True if sanitization was needed.</param>
        /// <returns>Sanitized local part.</returns>
        public static string SanitizeLocalPart(string localPart, out bool wasSanitized)
        {
            wasSanitized = false;
            if (string.IsNullOrEmpty(localPart))
            {
                return localPart;
            }

            // Each invalid character becomes one hyphen, so the length is kept until the dot
            // clean-up below; for example "a b" becomes "a-b".
            var sb = new StringBuilder(localPart.Length);
            foreach (var c in localPart)
            {
                if (IsValidAtextCharacter(c))
                {
                    sb.Append(c);
                }
                else
                {
                    // Replace invalid character with hyphen
                    sb.Append('-');
                    wasSanitized = true;
                }
            }

            var sanitized = sb.ToString();

            // Clean up consecutive dots and leading/trailing dots
            while (sanitized.StartsWith("."))
            {
                sanitized = sanitized.Substring(1);
                wasSanitized = true;
            }
            while (sanitized.EndsWith("."))
            {
                sanitized = sanitized.Substring(0, sanitized.Length - 1);
                wasSanitized = true;
            }
            // Replace is repeated because one pass turns "..." into "..", not ".".
            while (sanitized.Contains(".."))
            {
                sanitized = sanitized.Replace("..", ".");
                wasSanitized = true;
            }

            return sanitized;
        }

        /// <summary>
        /// Sanitizes a domain part for RFC 5322 compliance.
        /// </summary>
        /// <param name="domain">The domain part to sanitize.</param>
        /// <param name="wasSanitized">True if sanitization was needed.</param>
        /// <returns>Sanitized domain.</returns>
        public static string SanitizeDomain(string domain, out bool wasSanitized)
        {
            wasSanitized = false;
            if (string.IsNullOrEmpty(domain))
            {
                return domain;
            }

            var sb = new StringBuilder(domain.Length);
            foreach (var c in domain)
            {
                if (IsValidDomainCharacter(c))
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append('-');
                    wasSanitized = true;
                }
            }

            var sanitized = sb.ToString();

            // Ensure domain has at least one TLD
            if (!HasValidTld(sanitized))
            {
                sanitized += ".local";
                wasSanitized = true;
            }

            return sanitized;
        }

        /// <summary>
        /// Converts a message ID that is NOT compliant with RFC 5322 to a message ID that IS compliant with RFC 5322, 
        /// but preserves as much of the original as possible by replacing only the invalid characters.
        /// </summary>
        /// <param name="messageId">The message ID to sanitize.</param>
        /// <param name="wasSanitized">Output parameter indicating whether sanitization was performed.</param>
        /// <returns>A RFC 5322 compliant message ID, or the same ID if already compliant.</returns>
        public static string SanitizeForRfc5322(string messageId, out bool wasSanitized)
        {
            wasSanitized = false;
            if (string.IsNullOrEmpty(messageId))
            {
                return messageId;
            }

            // Either bracket counts, so an id with only one bracket comes back with both.
            var hasAngleBrackets = messageId.StartsWith(MIG.ANGLE_BRACKET_LEFT);
            var hasClosingBracket = messageId.EndsWith(MIG.ANGLE_BRACKET_RIGHT);

            // Remove angle brackets for processing
            var cleanId = StripAngleBrackets(messageId);

            // Split into local and domain parts
            var atIndex = cleanId.LastIndexOf('@');
            string localPart;
            string domainPart;

            // When '@' is missing or comes first, the whole string is treated as the local part
            // and no domain is added here.
            if (atIndex > 0)
            {
                localPart = cleanId.Substring(0, atIndex);
                domainPart = cleanId.Substring(atIndex + 1);
            }
            else
            {
                // No domain part, treat entire string as local part
                localPart = cleanId;
                domainPart = string.Empty;
            }

            // Sanitize each part
            var sanitizedLocal = SanitizeLocalPart(localPart, out var localSanitized);
            var sanitizedDomain = !string.IsNullOrEmpty(domainPart)
                ? SanitizeDomain(domainPart, out var domainSanitized)
                : domainPart;

            // This is judged by comparing strings and not by the out flag, and it comes to the
            // same thing: the domain changes exactly when that flag would be set.
            var wasDomainSanitized = !string.IsNullOrEmpty(domainPart) && sanitizedDomain != domainPart;
            wasSanitized = localSanitized || wasDomainSanitized;

            // Reassemble the message ID
            var result = !string.IsNullOrEmpty(sanitizedDomain)
                ? sanitizedLocal + "@" + sanitizedDomain
                : sanitizedLocal;

            // Re-add angle brackets if they were present
            if (hasAngleBrackets || hasClosingBracket)
            {
                result = WrapInAngleBrackets(result);
            }

            return result;
        }

        public static string SanitizeForRfc5322(string messageId)
        {
            return SanitizeForRfc5322(messageId, out _);
        }

        /// <summary>
        /// Normalizes a message ID for Gmail import by sanitizing invalid characters
        /// and ensuring the domain part is present.
        /// </summary>
        /// <param name="messageId">The message ID to normalize.</param>
        /// <param name="defaultDomain">Default domain to use if no domain part exists.</param>
        /// <param name="wasSanitized">True if sanitization was performed.</param>
        /// <returns>A Gmail-compatible message ID.</returns>
        public static string NormalizeForGmailImport(string messageId, string defaultDomain, out bool wasSanitized)
        {
            wasSanitized = false;
            if (string.IsNullOrEmpty(messageId))
            {
                return messageId;
            }

            // First sanitize the message ID
            var sanitized = SanitizeForRfc5322(messageId, out wasSanitized);

            // Ensure angle brackets for Gmail
            sanitized = string.IsNullOrEmpty(sanitized) ? "<>" : WrapInAngleBrackets(sanitized);

            // If no domain part, add default domain
            if (!StripAngleBrackets(sanitized).Contains("@"))
            {
                sanitized = sanitized.Insert(sanitized.Length - 1, "@" + defaultDomain);
            }

            if (wasSanitized)
            {
                _logger.Debug("Message ID sanitized for Gmail import. Original: '{original}', Sanitized: '{sanitized}'",
                             messageId, sanitized);
            }

            return sanitized;
        }

        public static string NormalizeForGmailImport(string messageId, string defaultDomain)
        {
            return NormalizeForGmailImport(messageId, defaultDomain, out _);
        }

        #endregion

        #region Private Helper Methods

        /// <summary>
        /// Removes at most one bracket from each end, and each end independently.
        /// </summary>
        private static string StripAngleBrackets(string messageId)
        {
            if (string.IsNullOrEmpty(messageId))
            {
                return messageId;
            }

            var result = messageId;
            if (result.StartsWith(MIG.ANGLE_BRACKET_LEFT))
            {
                result = result.Substring(1);
            }
            if (result.EndsWith(MIG.ANGLE_BRACKET_RIGHT))
            {
                result = result.Substring(0, result.Length - 1);
            }

            return result;
        }

        private static bool IsValidLocalPart(string localPart)
        {
            if (string.IsNullOrEmpty(localPart))
            {
                return false;
            }

            foreach (var c in localPart)
            {
                if (!IsValidAtextCharacter(c))
                {
                    return false;
                }
            }

            // RFC 5322: dots cannot be at start or end, and cannot be consecutive
            if (localPart.StartsWith(".") || localPart.EndsWith(".") || localPart.Contains(".."))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Only characters are checked here; the dot requirement that SanitizeDomain enforces is
        /// not checked, so "host" is valid.
        /// </summary>
        private static bool IsValidDomain(string domain)
        {
            if (string.IsNullOrEmpty(domain))
            {
                return false;
            }

            foreach (var c in domain)
            {
                if (!IsValidDomainCharacter(c))
                {
                    return false;
                }
            }

            return true;
        }

        #endregion
    }
}
