/*
 * Translates permission roles between SharePoint role definition ids and the role names used for
 * Google targets, and parses the lowercase role, principal-type and role-definition strings
 * handled by the 2007 methods. The public GetRoleDef picks a mapping table from its flags.
 * GetRoleSharePoint2007 tries its own name table first and falls back to GetRoleDef.
 * GetHighestRoleSharePoint2007 runs that per comma-separated entry and keeps the top result as
 * ranked by GetRoleRank.
 */
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using Microsoft.SharePoint.Client.Utilities;
using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

    public static class OneDriveAclHelper
    {
        /// <summary>
        /// overrideAcl takes precedence over both Google flags and returns the enum name unchanged.
        /// The shared-drive table needs both isGoogle and isGoogleSharedDrive; otherwise the
        /// two-argument overload decides.
        /// </summary>
        public static string GetRoleDef(RoleDefId aclRole, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            if (overrideAcl)
            {
                return aclRole.ToString();
            }

            if (isGoogle && isGoogleSharedDrive)
            {
                return GetGoogleSharedDriveRoleDef(aclRole);
            }

            return GetRoleDef(aclRole, isGoogle);
        }

        /// <summary>
        /// Non-Google targets get the enum name. For Google, the deny-write variants drop to
        /// "Reader", while Contributor, DisableInheritance and Owner become "Editor". Any other
        /// value gives null.
        /// </summary>
        private static string? GetRoleDef(RoleDefId aclRole, bool isGoogle)
        {
            if (!isGoogle)
            {
                return aclRole.ToString();
            }

            switch (aclRole)
            {
                case RoleDefId.Reader:
                case RoleDefId.DisableInheritancePlusDenyWrite:
                case RoleDefId.DisableInheritancePlusDenyWriteDelete:
                    return "Reader";
                case RoleDefId.Contributor:
                case RoleDefId.DisableInheritance:
                case RoleDefId.Owner:
                    return "Editor";
            }

            return null;
        }

        /// <summary>
        /// Shared drives keep a middle level: the deny-write variant, DisableInheritance and Owner
        /// map to "Content Manager", while Contributor stays "Editor". Unlisted values give null.
        /// </summary>
        private static string? GetGoogleSharedDriveRoleDef(RoleDefId aclRole)
        {
            switch (aclRole)
            {
                case RoleDefId.Reader:
                case RoleDefId.DisableInheritancePlusDenyWriteDelete:
                    return "Reader";

                case RoleDefId.DisableInheritancePlusDenyWrite:
                case RoleDefId.DisableInheritance:
                case RoleDefId.Owner:
                    return "Content Manager";

                case RoleDefId.Contributor:
                    return "Editor";
            }

            return null;
        }

        /// <summary>
        /// Matching is case-sensitive. Names outside the table are tried as enum names or numeric
        /// strings. Anything else, including null, yields the enum's default value.
        /// </summary>
        public static RoleDefId GetRoleDef(string aclRole)
        {
            switch (aclRole)
            {
                case "Reader":
                case "Visitors":
                    return RoleDefId.Reader;
                case "Editor":
                case "Content Manager":
                    return RoleDefId.Contributor;
                case "Owner":
                    return RoleDefId.Owner;
            }

            if (Enum.TryParse<RoleDefId>(aclRole, out var roleDefIdValue))
            {
                return roleDefIdValue;
            }

            return default;
        }

        /// <summary>
        /// The named cases only match lowercase input. Otherwise permMask is cast to RoleDefId and
        /// mapped, and only "Owner", "Editor" or "Reader" are passed back.
        /// </summary>
        public static string GetRoleSharePoint2007(string aclRole, int permMask, bool isGoogle, bool isGoogleSharedDrive, bool overrideAcl = false)
        {
            switch (aclRole)
            {
                case "reader":
                case "disableinheritancepluswrite":
                    return "Reader";
                case "contributor":
                    return "Editor";
                case "owner":
                    return "Owner";
            }
            try
            {
                var roleDef = GetRoleDef((RoleDefId)permMask, isGoogle, overrideAcl, isGoogleSharedDrive);
                // A null mapping makes Equals throw, and the empty catch turns that into the empty
                // result. "Content Manager" also ends up empty because it is not in this list.
                if (roleDef.Equals("Owner") || roleDef.Equals("Editor") || roleDef.Equals("Reader"))
                {
                    return roleDef;
                }
            }
            catch { }

            return string.Empty;
        }

        public static PrincipalType GetPrincipalType2007(string principalType)
        {
            if (!string.IsNullOrEmpty(principalType))
            {
                // Lowering makes the match case-insensitive. A null or empty value skips it and
                // reaches the default branch, which throws.
                principalType = principalType.ToLower();
            }

            switch (principalType)
            {
                case "none":
                    return PrincipalType.None;
                case "user":
                    return PrincipalType.User;
                case "distributionlist":
                    return PrincipalType.DistributionList;
                case "securitygroup":
                    return PrincipalType.SecurityGroup;
                case "sharepointgroup":
                    return PrincipalType.SharePointGroup;
                case "all":
                    return PrincipalType.All;
                default:
                    throw new ArgumentOutOfRangeException(nameof(principalType), principalType);
            }
        }

        public static int GetRoleDefinitionId2007(string roleDefinitionId)
        {
            if (!string.IsNullOrEmpty(roleDefinitionId))
            {
                // The same lowering applies here. Here "viewonly" maps to GuestLimitedAccess and
                // "nopermission" to None, while unknown, empty or null input throws.
                roleDefinitionId = roleDefinitionId.ToLower();
            }

            switch (roleDefinitionId)
            {
                case "reader":
                    return (int)RoleDefId.Reader;
                case "owner":
                    return (int)RoleDefId.Owner;
                case "viewonly":
                    return (int)RoleDefId.GuestLimitedAccess;
                case "contributor":
                    return (int)RoleDefId.Contributor;
                case "disableinheritancepluswrite":
                    return (int)RoleDefId.DisableInheritancePlusDenyWrite;
                case "disableinheritancepluswritedelete":
                    return (int)RoleDefId.DisableInheritancePlusDenyWriteDelete;
                case "disableinheritance":
                    return (int)RoleDefId.DisableInheritance;
                case "nopermission":
                    return (int)RoleDefId.None;
                default:
                    throw new ArgumentOutOfRangeException(roleDefinitionId);
            }
        }

        /// <summary>
        /// Each comma-separated entry is trimmed, lowercased and mapped with a permMask of 0, and
        /// the highest mapped role is returned.
        /// </summary>
        public static string GetHighestRoleSharePoint2007(string roles, bool isGoogle, bool isGoogleSharedDrive)
        {
            if (string.IsNullOrEmpty(roles))
            {
                return string.Empty;
            }

            string highest = string.Empty;
            // Example: "Reader, Owner" becomes "reader", mapped to "Reader" (rank 1), then
            // "owner", mapped to "Owner" (rank 3), so the result is "Owner". Entries outside the
            // name table fall back to mapping mask 0.
            string[] roleList = roles.Split(',');
            for (int index = 0; index < roleList.Length; index++)
            {
                string role = roleList[index].Trim();
                var roleText = role.ToLower();

                var mapped = GetRoleSharePoint2007(roleText, 0, isGoogle, isGoogleSharedDrive);
                // The comparison is strict, so on equal ranks the earlier entry is kept.
                if (GetRoleRank(mapped) > GetRoleRank(highest))
                {
                    highest = mapped;
                }
            }
            return highest;
        }

        /// <summary>
        /// Unrecognised names, including "" and "Content Manager", rank 0, so they never replace
        /// the empty starting value.
        /// </summary>
        private static int GetRoleRank(string role)
        {
            switch (role)
            {
                case "Owner":
                    return 3;
                case "Editor":
                    return 2;
                case "Reader":
                    return 1;
                default:
                    return 0;
            }
        }
    }
