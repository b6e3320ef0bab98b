using System;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.FileSystem
{
    /// <summary>
    /// Computes effective NTFS permissions for files and folders.
    /// </summary>
    public class NtfsEffectivePermissionCalculator
    {
        private readonly ActiveDirectoryGroupResolver _groupResolver;
        private readonly Dictionary<string, ActiveDirectoryPrincipal> _adUsers;
        private readonly Logger _logger = LogManager.GetLogger(Messages.aci(-1610695702));

        public NtfsEffectivePermissionCalculator(
            ActiveDirectoryGroupResolver groupResolver,
            Dictionary<string, ActiveDirectoryPrincipal> adUsers)
        {
            _groupResolver = groupResolver ?? throw new ArgumentNullException(Messages.aci(-1610695742));
            _adUsers = adUsers ?? throw new ArgumentNullException(Messages.aci(-1610695719));
        }

        /// <summary>
        /// These Test wrappers expose the private helpers unchanged.
        /// </summary>
        public static string TestExtractNameWithoutDomain(string identity)
        {
            return ExtractNameWithoutDomain(identity);
        }

        public bool TestIsGroup(string identity)
        {
            return IsGroup(identity);
        }

        public bool TestIsUser(string identity)
        {
            return IsUser(identity);
        }

        public string TestGetUserEmail(string userIdentity)
        {
            return GetUserEmail(userIdentity);
        }

        /// <summary>
        /// Checks if the given identity resolves to an Active Directory user.
        /// </summary>
        private bool IsUser(string identity)
        {
            if (string.IsNullOrWhiteSpace(identity))
                return false;

            // Try direct match first
            var normalized = identity.ToLowerInvariant();
            if (_adUsers.TryGetValue(normalized, out var principal))
            {
                return principal.PrincipalType == PrincipalType.User;
            }

            // Try matching the short name (without domain prefix)
            var shortName = ExtractNameWithoutDomain(identity).ToLowerInvariant();
            if (_adUsers.TryGetValue(shortName, out principal))
            {
                return principal.PrincipalType == PrincipalType.User;
            }

            // Fallback: an identity that is not found is treated as a user
            return true;
        }

        /// <summary>
        /// Checks if the given identity resolves to an Active Directory group.
        /// </summary>
        private bool IsGroup(string identity)
        {
            if (string.IsNullOrWhiteSpace(identity))
                return false;

            // Try direct match first (for group names)
            var normalized = identity.ToLowerInvariant();
            if (_adUsers.TryGetValue(normalized, out var principal))
            {
                return principal.PrincipalType == PrincipalType.Group;
            }

            // Try matching the short name (without domain prefix)
            var shortName = identity;
            if (identity.Contains(Messages.aci(-1610704417)))
            {
                // Domain\GroupName format
                shortName = identity.Split('\\')[1];
            }
            normalized = shortName.ToLowerInvariant();
            
            if (_adUsers.TryGetValue(normalized, out principal))
            {
                return principal.PrincipalType == PrincipalType.Group;
            }

            if (identity.EndsWith(Messages.aci(-1610695571), StringComparison.OrdinalIgnoreCase) ||
                identity.EndsWith(Messages.aci(-1610695568), StringComparison.OrdinalIgnoreCase) ||
                identity.EndsWith(Messages.aci(-1610695612), StringComparison.OrdinalIgnoreCase) ||
                identity.EndsWith(Messages.aci(-1610695639), StringComparison.OrdinalIgnoreCase) ||
                identity.Contains(Messages.aci(-1610695643)) ||
                 identity.Contains(Messages.aci(-1610695626)))
            {
                  return true;
            }

            return false;
        }

        /// <summary>
        /// Extracts the name portion from a domain\username identity.
        /// </summary>
        private static string ExtractNameWithoutDomain(string identity)
        {
            if (string.IsNullOrWhiteSpace(identity))
                return identity;

            var backslashIndex = identity.LastIndexOf('\\');
            if (backslashIndex >= 0 && backslashIndex < identity.Length - 1)
            {
                return identity.Substring(backslashIndex + 1);
            }

            return identity;
        }

        /// <summary>
        /// Gets the email address (UPN) for an AD user.
        /// </summary>
        private string? GetUserEmail(string userIdentity)
        {
            if (string.IsNullOrWhiteSpace(userIdentity))
                return null;

            // Try direct UPN match - use ToLowerInvariant for proper string normalization
            var normalized = userIdentity.ToLowerInvariant();
            if (_adUsers.TryGetValue(normalized, out var principal))
            {
                return principal.Address;
            }

            // Try without domain prefix
            if (userIdentity.Contains(Messages.aci(-1610704417)))
            {
                var shortName = userIdentity.Split('\\')[1].ToLowerInvariant();
                if (_adUsers.TryGetValue(shortName, out principal))
                {
                    return principal.Address;
                }
            }

            _logger.Warn(Messages.aci(-1610695677), userIdentity);
            return null;
        }


    }
}
