/*
 * Looks up users in a dictionary of UserGroupDetailed values by linear scan. It maps a unique id
 * to the matching entry's dictionary key, and an email or user principal name to a unique id or
 * display name. Each method returns an empty string for null or empty input before checking the
 * dictionary, throws SharePointExporterException when the dictionary is null, and returns an empty
 * string when nothing matches. The two email lookups can first rewrite the address's domain
 * through DomainReplacer using the configuration.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group
{
    public static class TeamsUserResolver
    {
        private static readonly Logger _logger = LogManager.GetLogger(Globals.LOGGER_PREFIX + nameof(TeamsUserResolver));

        /// <summary>
        /// Resolve user email using UserID (Microsoft Unique Id Guid string).
        /// </summary>
        /// <param name="id">Microsoft unique ID</param>
        /// <param name="allUsers">List of all users.</param>
        /// <returns>string</returns>
        public static string ResolveUserEmailByUniqueId(
            string id,
            IDictionary<string, UserGroupDetailed> allUsers)
        {
            string parsed = id;
            // An empty id returns before the null check on allUsers, so a null dictionary only
            // throws for a non-empty id.
            if (string.IsNullOrEmpty(parsed))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException("User container empty. Unable to resolve unique Id into email.");
            }

            string retVal = string.Empty;

            // Only users with a non-empty Email are considered, and UniqueId is compared ignoring
            // case. With duplicate ids, the first in the dictionary's enumeration order wins.
            KeyValuePair<string, UserGroupDetailed> user = allUsers
                .FirstOrDefault(x =>
                    (!string.IsNullOrEmpty(x.Value.Email))
                    && (x.Value.UniqueId.Equals(parsed, StringComparison.InvariantCultureIgnoreCase)));

            // FirstOrDefault gives a pair with a null key and value when nothing matches, so
            // comparing with default detects a miss.
            if (!user.Equals(default(KeyValuePair<string, UserGroupDetailed>)))
            {
                // The dictionary key is returned, not the Email property of the value.
                retVal = user.Key;
            }
            else
            {
                _logger.Warn("{0} user unique id not resolved. Searched in {1} users.", parsed, allUsers.Count);
            }

            return retVal;
        }

        /// <summary>
        /// Resolve UserID (Microsoft Unique Id Guid string) using email.
        /// </summary>
        /// <param name="configuration">Main configuration</param>
        /// <param name="email">email of user to search for.</param>
        /// <param name="allUsers">List of all users.</param>
        /// <returns>string</returns>
        public static string ResolveUserIdByEmail(
            Configuration configuration,
            string email,
            IDictionary<string, UserGroupDetailed> allUsers,
            bool replaceDomains)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException("User container empty. Unable to resolve email into unique Id.");
            }

            string retVal = string.Empty;
            string parsed = email;
            // The rewrite changes only the local copy through ref. The caller's email is kept, and
            // both appear in the trace log below.
            if (replaceDomains)
            {
                DomainReplacer.ReplaceDomainAddreses(ref parsed,
                    DomainReplacementType.EmailAddresses, configuration);
            }

            // A user matches on Email or on UserPrincipalName, each ignoring case, so a user with
            // an empty Email can still match by principal name.
            KeyValuePair<string, UserGroupDetailed> user = allUsers
                .FirstOrDefault(x =>
                    ((!string.IsNullOrEmpty(x.Value.Email))
                    && (x.Value.Email.Equals(parsed, StringComparison.InvariantCultureIgnoreCase)))
                    || ((!string.IsNullOrEmpty(x.Value.UserPrincipalName))
                    && (x.Value.UserPrincipalName.Equals(parsed, StringComparison.InvariantCultureIgnoreCase)))
                    );

            if ((!user.Equals(default(KeyValuePair<string, UserGroupDetailed>))) && (user.Value != null))
            {
                // The value's UniqueId is returned. A miss leaves the empty string and is only
                // traced, with no warning.
                retVal = user.Value.UniqueId;
            }
            _logger.Trace($"Resolved user by email: {retVal} <-- {email} EmailReplacance: {replaceDomains} New Email {parsed}");

            return retVal;
        }

        /// <summary>
        /// Resolve User Name using email.
        /// </summary>
        /// <param name="configuration">Main configuration</param>
        /// <param name="email">email of user to search for.</param>
        /// <param name="allUsers">List of all users.</param>
        /// <returns>string</returns>
        public static string ResolveUserNameByEmail(
            Configuration configuration,
            string email,
            IDictionary<string, UserGroupDetailed> allUsers,
            bool replaceDomains)
        {
            if (string.IsNullOrEmpty(email))
            {
                return string.Empty;
            }

            if (allUsers == null)
            {
                throw new SharePointExporterException("User container empty. Unable to resolve email into unique name.");
            }

            string retVal = string.Empty;
            string parsed = email;
            // Domain rewriting and matching follow ResolveUserIdByEmail exactly; only the returned
            // field differs.
            if (replaceDomains)
            {
                DomainReplacer.ReplaceDomainAddreses(ref parsed,
                    DomainReplacementType.EmailAddresses, configuration);
            }

            KeyValuePair<string, UserGroupDetailed> user = allUsers
                .FirstOrDefault(x =>
                    ((!string.IsNullOrEmpty(x.Value.Email))
                    && (x.Value.Email.Equals(parsed, StringComparison.InvariantCultureIgnoreCase)))
                    || ((!string.IsNullOrEmpty(x.Value.UserPrincipalName))
                    && (x.Value.UserPrincipalName.Equals(parsed, StringComparison.InvariantCultureIgnoreCase)))
                    );

            if ((!user.Equals(default(KeyValuePair<string, UserGroupDetailed>))) && (user.Value != null))
            {
                // DisplayName is returned, and a miss returns the empty string with no log entry.
                retVal = user.Value.DisplayName;
            }

            return retVal;
        }
    }
}
