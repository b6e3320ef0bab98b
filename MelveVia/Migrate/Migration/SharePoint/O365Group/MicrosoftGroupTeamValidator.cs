using System.Linq;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    /// <summary>
    /// Validation helper for Microsoft 365 group and team creation.
    /// </summary>
    public static class MicrosoftGroupTeamValidator
    {
        /// <summary>
        /// Microsoft group description max length.
        /// </summary>
        public const int MICROSOFT_GROUP_DESCRIPTION_MAX_LENGTH = 1024;

        /// <summary>
        /// Microsoft group name max length.
        /// </summary>
        public const int MICROSOFT_GROUP_NAME_MAX_LENGTH = 256;

        /// <summary>
        /// Microsoft group mail nickname message.
        /// </summary>
        public const string MICROSOFT_GROUP_MAIL_NICKNAME_MESSAGE = "MailNickname should not exceed 64 characters in length and only contain characters in the ASCII character set 0-127 except the following: \" @ ( ) \\ [ ] ; : . <> , SPACE";
        /// <summary>
        /// The pattern is built once and reused on every call.
        /// </summary>
        private static readonly Regex ValidChars = new Regex(StringDecoder.DecodeString(-136761279));

        /// <summary>
        /// Returns true if the given nick name is valid. If valid then the second element of the tuple
        /// will contain the name part of the input.
        /// </summary>
        public static (bool isValid, string cleanedName) IsValidMailNickname(string inputEmail)
        {
            if (string.IsNullOrEmpty(inputEmail))
            {
                return (false, null);
            }

            // The length limit of 64 applies to the whole input before the name part is taken out,
            // so an address longer than 64 characters fails even if its name part is short.
            if (inputEmail.Length > 64)
            {
                return (false, null);
            }

            // Two or more '@' signs are rejected at once. With one or none, the name part is taken
            // next.
            if (inputEmail.Count(x => x == '@') >= 2)
            {
                return (false, null);
            }

            var email = StringUtil.GetEmailNamePart(inputEmail);
            // The same decoded value is checked at both the start and the end of the name part.
            if (email.StartsWith(StringDecoder.DecodeString(-136761526)) || email.EndsWith(StringDecoder.DecodeString(-136761526)))
            {
                return (false, null);
            }

            if (!ValidChars.IsMatch(email))
            {
                return (false, null);
            }

            // On success the cleaned name part is returned. Every failure returns null as the
            // second value.
            return (true, email);
        }

        /// <summary>
        /// A null description counts as valid. Only text longer than 1024 characters is rejected.
        /// </summary>
        public static bool IsValidDescription(string description)
        {
            if (description != null)
            {
                if (description.Length > MICROSOFT_GROUP_DESCRIPTION_MAX_LENGTH)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// A null or empty display name is accepted. The only thing checked is that the length is
        /// no more than 256.
        /// </summary>
        public static bool IsValidDisplayName(string displayName)
        {
            if (displayName != null)
            {
                if (displayName.Length > MICROSOFT_GROUP_NAME_MAX_LENGTH)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
