/*
 * Converts SharePoint and OneDrive data read through CSOM into the migration's own models and
 * access-control entries. The login helpers add or strip claims-style prefixes. The admin-URL
 * helpers either accept a configured SharePoint Online admin address or derive one from a domain
 * such as name.onmicrosoft.tld. RoleAssignments turns CSOM role assignments into
 * SharePointRoleAssignment objects. AddAclItems then reads these and routes each member by
 * principal type to a user, domain-group or security-group builder, which looks up a role name
 * through OneDriveAclHelper. Sharing-link groups carry a link kind and a share id in their titles
 * and are handled by the two BuildSharingLinkAcl methods; ResolveLinkKind maps the scope and user
 * those methods write back to a link kind. The class holds no state between calls other than the
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.CustomExceptions;
using MelveVia.Migrate.Migration.Microsoft.Exceptions;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using Microsoft.SharePoint.Client;
using NLog;
using ObjectSharingInformation = MelveVia.Migrate.Migration.Core.ObjectSharingInformation;
using ObjectSharingInformationUser = MelveVia.Migrate.Migration.Core.ObjectSharingInformationUser;
using SharingLinkInfo = MelveVia.Migrate.Migration.Core.SharingLinkInfo;
using SharingLinkKind = MelveVia.Migrate.Migration.Core.SharingLinkKind;
using ObjectSharingSettings = global::Microsoft.SharePoint.Client.ObjectSharingSettings;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    /// <summary>
    /// Stateless helpers; every member is static and takes everything it needs as arguments.
    /// </summary>
    public static class OneDriveHelper
    {
        private static readonly Logger _logger = LogManager.GetLogger(nameof(OneDriveHelper));
        /// <summary>
        /// Role definition id that AddAclItems filters out of every binding, and that the
        /// sharing-link builders drop without logging it as an unknown role.
        /// </summary>
        private const int LimitedAccessRoleDefinitionId = 1073741825;

        public static string SharePointOnlineUserId(string user)
        {
            // Builds the SharePoint Online claims login for a user name; GetLoginWithoutPrefix
            // strips exactly this prefix again.
            return $"i:0#.f|membership|{user}";
        }

        public static string SharePointUserId(string user, string domain)
        {
            // Builds the Windows claims login with a backslash between domain and user;
            // GetLoginWithoutPrefix does not recognise this form.
            return $"i:0#.w|{domain}\\{user}";
        }

        public static string GetLoginWithoutPrefix(string user)
        {
            string cleanUser = null;
            // The prefix test is case-sensitive, so a login that differs from the prefix only in
            // case returns null here.
            if (string.IsNullOrEmpty(user) || !user.StartsWith("i:0#.f|membership|"))
            {
                return null;
            }

            if (user.IndexOf("i:0#.f|membership|", StringComparison.OrdinalIgnoreCase) != -1)
            {
                // 18 is the length of the prefix, so a login made of the prefix followed by "abc"
                // returns "abc". The case-insensitive IndexOf above always succeeds once the
                // StartsWith check has passed.
                cleanUser = user.Substring(18);
            }

            return cleanUser;
        }

        public static string GetCheckSharePointAdminUrl(string domain, bool isHybrid, string sharePointAdminUrl = null)
        {
            if (string.IsNullOrEmpty(domain) && string.IsNullOrEmpty(sharePointAdminUrl))
            {
                // Only reached when both domain and the explicit admin URL are empty, so the guard
                // is applied to domain alone.
                ThrowIf.Argument.IsEmpty(domain, nameof(domain));
            }

            if (isHybrid)
            {
                // In hybrid setups the configured URL is required and is returned without format
                // or host checks.
                if (string.IsNullOrEmpty(sharePointAdminUrl))
                {
                    throw new ConfigurationCheckException("SharePointAdminUrl must be provided in the configuration when using SharePoint hybrid.");
                }

                return sharePointAdminUrl;
            }

            // An explicit non-hybrid URL is accepted only if its lowercase form passes IsValidUrl
            // and contains ".sharepoint."; any other value falls through to derivation from the
            // domain.
            if (!string.IsNullOrEmpty(sharePointAdminUrl) && IsValidUrl(sharePointAdminUrl.ToLower()) && sharePointAdminUrl.ToLower().Contains(".sharepoint."))
            {
                return sharePointAdminUrl;
            }

            StringBuilder stringBuilder = new StringBuilder();

            // Derives from the domain alone, because an empty admin name adds no second tenant
            // candidate in GetSharePointAdminUrl.
            var sharepointAdminUrl = GetSharePointAdminUrl(domain, string.Empty);
            if (!string.IsNullOrEmpty(sharepointAdminUrl))
            {
                return sharepointAdminUrl;
            }

            // The failure text names the rejected admin URL as well when one was configured, then
            // the message is thrown as a ConfigurationCheckException.
            stringBuilder.AppendLine(string.IsNullOrEmpty(sharePointAdminUrl) ? $"Failed to determine SPOAdminurl for domain: {domain}.": $"Failed to determine SPOAdminurl for domain: {domain} or the SPOAdminUrl: {sharePointAdminUrl}.");
            stringBuilder.AppendLine("Please make sure you are using a Global Administrator as login for migrating to/from SharePoint online.");
            stringBuilder.AppendLine("Either this account cannot be found in Azure or the SharePoint service has not been deployed yet.");
            stringBuilder.AppendLine("See https://support.melvevia.io/tec/sentinel/1423203900/ for more information.");

            throw new ConfigurationCheckException(stringBuilder.ToString());
        }

        private static bool IsValidUrl(string path)
        {
            // Requires an http or https scheme, a host containing at least one dot, and at least
            // one further URL character. A new Regex is built on every call.
            Regex r = new Regex(@"^(?:http(s)?://)[\w.-]+(?:\.[\w\.-]+)+[\w\-\._~:/?#[\]@!\$&'\(\)\*\+,;=.]+$"); //with protocol
            return r.Match(path).Success;
        }

        public static string GetSharePointAdminUrl(string domainName, string adminName)
        {
            // The domain is always tried first; the admin's domain is appended only when it
            // differs.
            var tenantNamesToTry = new List<string> { domainName };

            var adminDomain = string.Empty;
            if (!string.IsNullOrEmpty(adminName))
            {
                // adminName can be an email or a domain\login.
                if (adminName.Contains('@'))
                {
                    // For an email-style admin name, the part after the at sign becomes the
                    // candidate tenant name.
                    adminDomain = StringUtil.GetEmailDomainPart(adminName);
                }
                else if (adminName.Contains("\\"))
                {
                    // For a domain\login admin name, the text before the first backslash becomes
                    // the candidate.
                    adminDomain = adminName.Substring(0, adminName.IndexOf("\\", StringComparison.OrdinalIgnoreCase));
                }
            }

            // Ordinal, case-sensitive comparison. When no admin name is given, the empty
            // adminDomain is added here and then skipped by the loop.
            if (!string.Equals(domainName, adminDomain))
            {
                // domain can differ from tenant name,
                // so try admin domain as a potential SPO tenant name.
                tenantNamesToTry.Add(adminDomain);
            }

            var url = string.Empty;

            foreach (var tenantName in tenantNamesToTry)
            {
                // Empty candidates and candidates without a dot never yield a URL.
                if (string.IsNullOrEmpty(tenantName))
                {
                    continue;
                }

                var idx = tenantName.IndexOf(".", StringComparison.OrdinalIgnoreCase);

                if (idx != -1)
                {
                    var prefix = tenantName.Substring(0,idx);
                    // 13 is the length of ".onmicrosoft.", so "abc.onmicrosoft.com" gives prefix
                    // "abc" and post "com". A domain such as "abc.example" gives an empty post
                    // here.
                    var post   = tenantName.Substring(idx).StartsWith(".onmicrosoft.", StringComparison.OrdinalIgnoreCase) ? tenantName.Substring(idx+13) : string.Empty;          //com

                    if (!string.IsNullOrEmpty(prefix))
                    {
                        // there could be no .onmicrosoft.[post] at the end
                        if (string.IsNullOrEmpty(post))
                        {
                            post = "com";
                        }

                        url = "https://" + prefix + "-admin.sharepoint." + post;

                        // The first candidate whose URL passes IsValidUrl wins. A failing URL is
                        // logged and cleared so the next candidate is tried.
                        if (IsValidUrl(url))
                        {
                            break;
                        }

                        _logger.Debug("Invalid Url: {0} (tried to be created for domain part of expDomain)", url);
                        url = string.Empty;
                    }
                }
            }

            // Empty when no candidate produced a valid URL; GetCheckSharePointAdminUrl treats that
            // as a configuration error.
            return url;
        }

        /// <summary>
        /// Copies CSOM role assignments into plain SharePointRoleAssignment objects, one per input
        /// entry and in input order. It reads RoleDefinitionBindings and Member, so those CSOM
        /// properties must already be loaded.
        /// </summary>
        public static List<SharePointRoleAssignment> RoleAssignments(List<RoleAssignment> roleAssignments)
        {
            // initialize list.
            if (roleAssignments == null)
            {
                // A null list yields an empty list rather than null, so callers can iterate the
                // result directly.
                return new List<SharePointRoleAssignment>(0);
            }

            var result = new List<SharePointRoleAssignment>();

            foreach (var roleAssignment in roleAssignments)
            {
                var roleDefList = new List<SharePointRoleAssignment.RoleDefinition>();

                // Assignments without loaded bindings still produce an entry, with an empty
                // binding list.
                if (roleAssignment.RoleDefinitionBindings != null)
                {
                    // Each binding keeps its numeric Id and a mapped role type; AddAclItems later
                    // filters on both.
                    foreach (RoleDefinition roleDefinition in roleAssignment.RoleDefinitionBindings)
                    {
                        roleDefList.Add(new SharePointRoleAssignment.RoleDefinition() { Id = roleDefinition.Id, RoleTypeKind = CSOMEnumMapper.Map(roleDefinition.RoleTypeKind) });        
                    }
                }

                // Only a CSOM User exposes Email. Groups and other principals get login, title and
                // principal type only, so their Email stays unset.
                var csomUser = roleAssignment.Member as User;
                SharePointUser member;
                if (csomUser != null)
                {
                    member = new SharePointUser()
                    {
                        Email            = csomUser.Email,
                        LoginName        = csomUser.LoginName,
                        PrincipalType    = CSOMEnumMapper.Map(csomUser.PrincipalType),
                        Title            = csomUser.Title
                    };
                }
                else
                {
                    member = new SharePointUser
                    {
                        LoginName     = roleAssignment.Member.LoginName,
                        Title         = roleAssignment.Member.Title,
                        PrincipalType = CSOMEnumMapper.Map(roleAssignment.Member.PrincipalType)
                    };
                }

                var sharePointRoleAssignment = new SharePointRoleAssignment
                {
                    RoleDefinitionBindings = roleDefList,
                    Member = member
                };
                result.Add(sharePointRoleAssignment);
            }

            return result;
        }

        /// <summary>
        /// Chooses which libraries to migrate from a semicolon-separated list of titles. An empty
        /// list selects every library.
        /// </summary>
        public static List<InternalSharePointList> LibrariesToProcess(
            string documentsPath, 
            List<InternalSharePointList> libraryLists, 
            out string libraryNotFound)
        {
            libraryNotFound = string.Empty;

            // Entries are lowercased and trimmed, so "Documents; Archive" becomes "documents" and
            // "archive".
            var librariesFromDocumentsPath = documentsPath.ToLower().Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(x => x.Trim()).ToList();
            List<InternalSharePointList> librariesToProcess;

            if (librariesFromDocumentsPath.Count > 0)
            {
                var librariesFromDocumentsPathHashList = librariesFromDocumentsPath.ToList();
                // Configured names with no matching library title, compared case-insensitively.
                var notFoundLibrariesFromDocumentsPath = librariesFromDocumentsPathHashList.Except(libraryLists.Select(x => x.Title), StringComparer.OrdinalIgnoreCase).ToList();

                if (notFoundLibrariesFromDocumentsPath.Count > 0)
                {
                    // Inform the user in the logs that some predefined libraries are missing.
                    _logger.Debug("Config = {0}. Did not find the predefined libraries",
                    string.Join(";", notFoundLibrariesFromDocumentsPath));
                    // With titles "Documents" and "Site Assets", the example above reports "Unable
                    // to locate SharePoint library: archive", in lowercase because the list was
                    // lowercased.
                    libraryNotFound = "Unable to locate SharePoint library: " + string.Join(";", notFoundLibrariesFromDocumentsPath);
                }

                // Always use libraries defined from configuration.
                librariesToProcess = libraryLists.Where(l => librariesFromDocumentsPath.Contains(l.Title.ToLower())).ToList();
            }
            else
            {
                // Returns a new list, so the caller can change the result without touching
                // libraryLists.
                librariesToProcess = libraryLists.ToList();
            }

            return librariesToProcess;
        }

        /// <summary>
        /// The full path of the document, such as 
        /// Shared%20Documents/folder/Copy%20of%20SharePointTest1/SubFolder/Sub%20SubFolder/File.pdf, must be analyzed taking into account other factors,
        /// for example: whether we're working with OneDrive or SharePoint, the source library, and whether the target in a OneDrive is of no-root multiple
        /// library, or a classic single library.
        /// The path will be stripped of all elements detailed by the parameters documentsDefaultView and libraryTitle (if not null), intermediate folders 
        /// will be preserved and source library titles will be added to them ("LibraryTitle\folder\Copy of SharePointTest1\SubFolder\Sub SubFolder")
        /// </summary>
        public static string GetFolderPathIncludingLibraryTitle(string path, string documentDefaultView, string libraryTitle, Configuration configuration, string googleFolder)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }

            /*  path:                       library2/Root/2/2.1/2.1.1/2.1.1.1/Root File (2.1.1.1).txt -> /Root/2/2.1/2.1.1/2.1.1.1/Root File (2.1.1.1).txt
                documentDefaultView:        Root
                libraryTitle:                library2
                return:                     library2/2/2.1/2.1.1/2.1.1.1 ------------------------.LastIndexOf('/') + .Trim('/')*/

            int indexOf                   = path.IndexOf(documentDefaultView, StringComparison.OrdinalIgnoreCase);
            // Matches the first case-insensitive occurrence of the view name anywhere in the path,
            // even inside a longer segment name, not only at a segment boundary.
            string defaultViewToStripFrom = documentDefaultView;
            int defaultViewToStripFromLen = defaultViewToStripFrom.Length;
            // Exchange WS imports get no library title in front of the folder path.
            string nonViewLibrary         = !configuration.IsExchangeWsImport() ? libraryTitle : string.Empty;

            // A path that does not contain the view name has no folder part.
            if (indexOf == -1)
                return string.Empty;

            path         = path.Substring(indexOf + defaultViewToStripFromLen);           // /2/2.1/2.1.1/2.1.1.1/Root File (2.1.1.1).txt
            // Everything after the last slash is the file name and is dropped.
            int lastSlash = path.LastIndexOf('/');
            if (lastSlash != -1)
            {
                var result = path.Substring(0, lastSlash).TrimStart('/');
                // A file directly under the view, such as "library2/Root/file.txt", leaves
                // "/file.txt", an empty folder part and therefore just "library2".
                result     = string.IsNullOrEmpty(result) ? nonViewLibrary : nonViewLibrary + "/" + result;
                if (!string.IsNullOrEmpty(googleFolder))
                {
                    // A non-empty googleFolder is put in front, so the previous example becomes
                    // "G/library2" for googleFolder "G".
                    result = googleFolder + "/" + result;
                }

                // Trimming removes the stray slash left when nonViewLibrary is empty.
                result = result.Trim('/');                                          // library2/2/2.1/2.1.1/2.1.1.1
                return result;
            }

            // Reached when nothing follows the view name or no slash remains after it.
            return string.Empty;
        }
        
        public static ObjectSharingInformation BuildObjectSharingInformation(ObjectSharingSettings settings)
        {
            // Returns null unless settings, its sharing information and its shared-with-users
            // collection are all present. SharingLinks is not part of this check.
            if (settings is { ObjectSharingInformation: { SharedWithUsersCollection: not null } })
            {
                // Each shared-with user is copied with only email and external flag.
                var list = new List<ObjectSharingInformationUser>(settings.ObjectSharingInformation.SharedWithUsersCollection.Count);

                foreach (var sharedWithUser in settings.ObjectSharingInformation.SharedWithUsersCollection)
                {
                    list.Add(new ObjectSharingInformationUser
                    {
                        Email = sharedWithUser.Email,
                        IsExternalUser = sharedWithUser.IsExternalUser
                    });
                }

                // Build sharing links list
                var sharingLinks = new List<SharingLinkInfo>();
                foreach (var sharingLink in settings.ObjectSharingInformation.SharingLinks)
                {
                    var sharingLinkInfo = new SharingLinkInfo
                    {
                        AllowsAnonymousAccess = sharingLink.AllowsAnonymousAccess,
                        Created = sharingLink.Created,
                        Expiration = sharingLink.Expiration,
                        HasExternalGuestInvitees = sharingLink.HasExternalGuestInvitees,
                        IsActive = sharingLink.IsActive,
                        IsEditLink = sharingLink.IsEditLink,
                        IsFormsLink = sharingLink.IsFormsLink,
                        IsUnhealthy = sharingLink.IsUnhealthy,
                        LastModified = sharingLink.LastModified,
                        LinkKind = (SharingLinkKind)sharingLink.LinkKind,
                        RequiresPassword = sharingLink.RequiresPassword,
                        RestrictedShareMembership = sharingLink.RestrictedShareMembership,
                        ShareId = sharingLink.ShareId,
                        TypeId = sharingLink.TypeId,
                        Url = sharingLink.Url
                    };
                    sharingLinks.Add(sharingLinkInfo);
                }

                return new ObjectSharingInformation
                {
                    IsSharedWithGuest = settings.ObjectSharingInformation.IsSharedWithGuest,
                    SharedWithUsersCollection = list,
                    AnonymousEditLink = settings.ObjectSharingInformation.AnonymousEditLink,
                    AnonymousViewLink = settings.ObjectSharingInformation.AnonymousViewLink,
                    SharingLinks = sharingLinks
                };
            }
            // A null result makes ShouldProcessSharingLink unable to match share ids, so it does
            // not skip links on that basis.
            return null;
        }

        /// <summary>
        /// The kind of sharing link to create for an access entry, the reverse of how the export
        /// writes a link's entry (BuildSharingLinkAcl): scope "default" is an organisation link,
        /// scope "user" with a link kind for user is that kind, scope "domain" a direct link and
        /// scope "anyone" an anonymous one. Roles other than read or none give the editing kind of
        /// organisation and anonymous links; anything else is Uninitialized.
        /// </summary>
        public static SharingLinkKind ResolveLinkKind(string scope, string role, string user)
        {
            var roleDefId = OneDriveAclHelper.GetRoleDef(role);
            // Any role that resolves to something other than Read or None counts as editing. For
            // example, role "read" with scope "anyone" gives AnonymousView.
            var canEdit = roleDefId != RoleDefId.Read && roleDefId != RoleDefId.None;

            switch (scope)
            {
                case "default":
                    return canEdit ? SharingLinkKind.OrganizationEdit : SharingLinkKind.OrganizationView;
                case "anyone":
                    return canEdit ? SharingLinkKind.AnonymousEdit : SharingLinkKind.AnonymousView;
                case "domain":
                    return SharingLinkKind.Direct;
                // The user string is parsed case-sensitively as an enum name, as written by
                // BuildSharingLinkAcl for Flexible and AnonymousView. If the parse fails, the
                // default branch applies.
                case AclItem.TypeUser when Enum.TryParse(user, false, out SharingLinkKind userKind):
                    // An AnonymousView entry with an editing role becomes AnonymousEdit; every
                    // other parsed kind is returned unchanged.
                    return userKind == SharingLinkKind.AnonymousView && canEdit ? SharingLinkKind.AnonymousEdit : userKind;
                default:
                    return SharingLinkKind.Uninitialized;
            }
        }

        /// <summary>
        /// Decides whether a sharing-link group should become an ACL entry. Flexible and
        /// AnonymousView are always kept; other kinds are kept only when the share id is known, or
        /// when it cannot be checked.
        /// </summary>
        public static bool ShouldProcessSharingLink(Guid shareId, SharingLinkKind linkKind, ObjectSharingInformation objectSharingInformation)
        {
            if (linkKind == SharingLinkKind.Flexible || linkKind == SharingLinkKind.AnonymousView)
            {
                return true;
            }

            // For other cases, we need to verify the ShareId matches an existing sharing link in the object's sharing information
            var noMatchingShareId = objectSharingInformation?.SharingLinks?.Any(x => x.ShareId == shareId) == false;
            // Unknown kinds are always skipped, even when their share id matches.
            if (noMatchingShareId || linkKind == SharingLinkKind.Unknown)
            {
                // Since the sharing links are already being migrated, we should skip setting them here.
                _logger.Trace("Skipping ACL processing for link kind {0}. Matched ShareId: {1}.", linkKind, shareId);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds one sharing-link ACL from a group whose title contains "SharingLinks", such as
        /// "A.B.OrganizationView.&lt;guid&gt;": part 2 is the link kind and part 3 the share id. It
        /// also copies the link's expiry from objectSharingInformation.
        /// </summary>
        public static AclItem BuildSharingLinkAcl(
            Configuration configuration,
            string groupTitle,
            List<string> groupEmails,
            SharePointRoleAssignment roleAssignment,
            ObjectSharingInformation objectSharingInformation,
            bool isGoogleSharedDrive)
        {
            if (string.IsNullOrEmpty(groupTitle) || !groupTitle.Contains("SharingLinks"))
            {
                _logger.Trace("Skipping: No SharingLink in RoleAssignment title");

                return null;
            }

            AclItem aclItem = null;

            try
            {
                _logger.Trace("Processing sharing role assignment: {0}", groupTitle);

                var splitValue = groupTitle.Split('.');

                // At least four dot-separated parts are needed so that index 3 exists.
                if (splitValue.Length <= 3)
                {
                    _logger.Trace("Skipping: Split value for roleAssignment is not 3: {0}", groupTitle);

                    return null;
                }

                // The share id becomes the ACL's PermissionId and is the key for matching sharing
                // links.
                if (!Guid.TryParse(splitValue[3], out Guid shareId))
                {
                    _logger.Trace("Skipping: Could not parse shareId to guid");

                    return null;
                }

                // The parse result is ignored. On failure linkKind keeps the enum's default value,
                // and the switch below drops it unless that value is one of the listed kinds.
                Enum.TryParse(splitValue[2], out SharingLinkKind linkKind);

                if (!ShouldProcessSharingLink(shareId, linkKind, objectSharingInformation))
                {
                    return null;
                }

                // Only the first role binding of the group is used; any further bindings are
                // ignored.
                var roleDefinition = roleAssignment.RoleDefinitionBindings.FirstOrDefault();

                if (roleDefinition == null)
                {
                    _logger.Trace("Skipping: RoleDefinitionBindings is null", groupTitle);
                    return null;
                }

                string scope;
                string user;

                switch (linkKind)
                {
                    case SharingLinkKind.DirectEdit:
                    case SharingLinkKind.Direct:
                        // Direct links are written as a domain-scoped entry for the configured
                        // import domain.
                        scope = "domain";
                        user = configuration.ImportDomain;
                        break;
                    case SharingLinkKind.OrganizationEdit:
                    case SharingLinkKind.OrganizationView:
                        scope = "default";
                        user = "default";
                        break;
                    case SharingLinkKind.Flexible:
                    case SharingLinkKind.AnonymousView:
                        // Flexible and AnonymousView store the kind name as the user, which
                        // ResolveLinkKind parses back.
                        scope = AclItem.TypeUser;
                        user = linkKind.ToString();
                        break;
                    default:
                        _logger.Trace("Skipping: Unknown LinkKind : {0}", linkKind);
                        return null;
                }

                // Same lookup as for ordinary users, with the override flag fixed at false.
                var role = OneDriveAclHelper.GetRoleDef((RoleDefId)roleDefinition.Id, configuration.MigrationPlatformImport.IsGoogleImport(), false, isGoogleSharedDrive);

                if (string.IsNullOrEmpty(role))
                {
                    // Limited-access bindings are dropped without a log entry; any other unmapped
                    // id is traced.
                    if (!LimitedAccessRoleDefinitionId.Equals(roleDefinition.Id))
                    {
                        _logger.Trace("Unknown role Id {0}, skipped", roleDefinition.Id);
                    }
                    return null;
                }

                aclItem = new AclItem
                {
                    PermissionId            = shareId.ToString(),
                    IsSharingLinkPermission = true,
                    Role                    = role,
                    Scope                   = scope,
                    User                    = user,
                    WithLink                = true,
                    SharingLinkUsers        = groupEmails
                };

                //Map other values
                var sharingLinkInfo = objectSharingInformation?.SharingLinks?.FirstOrDefault(link => link.ShareId == shareId);
                if (sharingLinkInfo != null)
                {
                    // The expiry is parsed with the current culture. An unparsable or empty value
                    // leaves ExpiryDate unset instead of failing.
                    if (DateTime.TryParse(sharingLinkInfo.Expiration, out var parsedExpirationDate))
                    {
                        aclItem.ExpiryDate = parsedExpirationDate;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, for example from a null roleAssignment, is logged, and the method
                // returns whatever aclItem was at that point, which is null unless construction
                // had already finished.
                _logger.Warn(e, "Error occurred during creating aclitem: ");
            }

            return aclItem;
        }

        /// <summary>
        /// Export-API variant of BuildSharingLinkAcl with the same title format and scopes. It does
        /// not check for a matching share id, sets no expiry date, and rejects titles whose link
        /// kind fails to parse.
        /// </summary>
        public static AclItem BuildSharingLinkAclExportApi(
            Configuration configuration,
            string groupTitle,
            List<string> groupEmails,
            SharePointRoleAssignment roleAssignment,
            bool isGoogleSharedDrive)
        {
            if (string.IsNullOrEmpty(groupTitle) || !groupTitle.Contains("SharingLinks"))
            {
                _logger.Trace("Skipping: No SharingLink in RoleAssignment title");

                return null;
            }

            AclItem aclItem = null;

            try
            {
                _logger.Trace("Processing sharing role assignment: {0}", groupTitle);

                var splitValue = groupTitle.Split('.');

                if (splitValue.Length <= 3)
                {
                    _logger.Trace("Skipping: Split value for roleAssignment is not 3: {0}", groupTitle);

                    return null;
                }

                if (!Guid.TryParse(splitValue[3], out Guid shareId))
                {
                    _logger.Trace("Skipping: Could not parse shareId to guid");

                    return null;
                }

                var parsed = Enum.TryParse(splitValue[2], out SharingLinkKind linkKind);
                if (!parsed)
                {
                    _logger.Trace("Skipping: Permission referenced at SharingLinks");

                    return null;
                }

                // Null-safe, so a missing assignment or binding list is skipped with a trace entry
                // instead of ending in the catch block.
                var roleDefinition = roleAssignment?.RoleDefinitionBindings?.FirstOrDefault();

                if (roleDefinition == null)
                {
                    _logger.Trace("Skipping: RoleDefinitionBindings is null", groupTitle);
                    return null;
                }

                string scope;
                string user;

                switch (linkKind)
                {
                    case SharingLinkKind.DirectEdit:
                    case SharingLinkKind.Direct:
                        scope = "domain";
                        // This is completely manufactured because 
                        // the way Export engine maps these values, we need to know the domain how logins get mapped/imported.
                        user = configuration.ImportDomain;
                        break;

                    case SharingLinkKind.OrganizationEdit:
                    case SharingLinkKind.OrganizationView:
                        scope = "default";
                        user = "default";
                        break;
                    case SharingLinkKind.Flexible:
                    case SharingLinkKind.AnonymousView:
                        scope = AclItem.TypeUser;
                        user = linkKind.ToString();
                        break;

                    case SharingLinkKind.Unknown:
                    default:
                        _logger.Trace("Skipping: Unknown LinkKind : {0}", linkKind);
                        return null;
                }

                var role = OneDriveAclHelper.GetRoleDef(
                    (RoleDefId)roleDefinition.Id,
                    configuration.MigrationPlatformImport.IsGoogleImport(),
                    false,
                    isGoogleSharedDrive);

                if (string.IsNullOrEmpty(role))
                {
                    if (!LimitedAccessRoleDefinitionId.Equals(roleDefinition.Id))
                    {
                        // Unknown role ids are logged at Debug level here, unlike the Trace level
                        // used in BuildSharingLinkAcl.
                        _logger.Debug("Unknown role Id {0}, skipped", roleDefinition.Id);
                    }
                    return null;
                }

                aclItem = new AclItem
                {
                    PermissionId = shareId.ToString(),
                    IsSharingLinkPermission = true,
                    Role = role,
                    Scope = scope,
                    User = user,
                    WithLink = true,
                    SharingLinkUsers = groupEmails
                };
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Error occurred during creating aclitem: ");
            }

            return aclItem;
        }
        
        /// <summary>
        /// Produces ACL entries for ordinary users and groups, one per usable role binding of each
        /// member. Sharing-link security groups are left out here and handled by the sharing-link
        /// builders.
        /// </summary>
        public static List<AclItem> AddAclItems(Configuration configuration, List<SharePointRoleAssignment> roleAssignments, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            if (roleAssignments is null)
                return new List<AclItem>();

            // Quick exit point; no need to run through the SharingRoles assignments produce no acls.
            if ((configuration.SharePointDocumentSharingType == DocumentEmailSharingType.GrantPermissionsNo && configuration.MigrationPlatform == MigrationPlatformExport.OneDrive) || 
                (configuration.SharePointOnPremiseDocumentSharingType == DocumentEmailSharingType.GrantPermissionsNo && configuration.IsSharePointOnPremise(true)))
                return new List<AclItem>();

            var aclItems = new List<AclItem>();
            foreach (var ra in roleAssignments)
            {
                // Assignments without a member are skipped, because the principal type decides
                // which builder is used.
                if (ra?.Member == null)
                    continue;
                // Null bindings, Guest roles and the limited-access id never produce entries, so a
                // member can contribute zero or several entries.
                foreach (var roleDefinition in ra.RoleDefinitionBindings.Where(x => x != null && x.RoleTypeKind != SharePointRoleType.Guest && x.Id != LimitedAccessRoleDefinitionId))
                {
                    AclItem aclItem;
                    switch (ra.Member.PrincipalType)
                    {
                        case SharePointPrincipalType.User:
                            aclItem = BuildAclForUser(ra.Member, roleDefinition, isGoogle, overrideAcl, isGoogleSharedDrive, configuration.MigrationPlatform.IsSharePointOnPremise());
                            break;

                        case SharePointPrincipalType.DomainGroup:
                            aclItem = BuildAclForDomainGroup(ra.Member, roleDefinition, isGoogle, overrideAcl, isGoogleSharedDrive);
                            // Logins from the federated directory claim provider keep the scope
                            // set by BuildAclForDomainGroup.
                            var indexOf = ra.Member.LoginName.IndexOf("federateddirectoryclaimprovider", StringComparison.OrdinalIgnoreCase);
                            if (aclItem != null && !isGoogle && indexOf < 0)
                            {
                                aclItem.Scope = AclItem.TypeSecurityGroup;
                            }
                            break;

                        case SharePointPrincipalType.SecurityGroup:
                            aclItem = BuildAclForSecurityGroup(ra.Member, roleDefinition, isGoogle, overrideAcl, isGoogleSharedDrive);
                            if (!isGoogle && aclItem != null)
                            {
                                // For non-Google targets a security-group member becomes a plain
                                // group; Google targets keep the security-group scope set by the
                                // builder.
                                aclItem.Scope = AclItem.TypeGroup;
                            }
                            break;
                        default:
                            // Principal types other than user, domain group and security group are
                            // dropped.
                            aclItem = null;
                            break;
                    }

                    if (aclItem != null)
                    {
                        _logger.Trace("Adding AclItem: User={0}, Role={1}, Scope={2}.", aclItem.User, aclItem.Role, aclItem.Scope);
                        aclItems.Add(aclItem);
                    }
                }
            }

            return aclItems;
        }

        /// <summary>
        /// Maps a principal type to an ACL scope string; unknown types give an empty string.
        /// </summary>
        public static string MapPrincipalTypeToAcl(SharePointPrincipalType principalType, string loginName)
        {
            switch (principalType)
            {
                case SharePointPrincipalType.User:
                    return AclItem.TypeUser;
                case SharePointPrincipalType.DomainGroup:
                    // A null login makes the comparison false, so it maps to a group. A login
                    // containing the claim-provider text also maps to a group. A login without it
                    // reaches the inner check, which cannot match, and so maps to a security
                    // group.
                    if (loginName?.IndexOf("federateddirectoryclaimprovider", StringComparison.OrdinalIgnoreCase) < 0)
                    {
                        if (loginName.IndexOf("c:0o.c|federateddirectoryclaimprovider", StringComparison.OrdinalIgnoreCase) != -1)
                        {
                            return AclItem.TypeGroup;
                        }

                        return AclItem.TypeSecurityGroup;
                    }

                    return AclItem.TypeGroup;
                case SharePointPrincipalType.SecurityGroup:
                    return AclItem.TypeGroup;
                default:
                    return string.Empty;
            }
        }
        /// <summary>
        /// Builds a user ACL entry, preferring a valid email. Otherwise it uses the cloud login
        /// without its prefix or, on-premise, an NT account taken from the login name or the title.
        /// </summary>
        private static AclItem BuildAclForUser(SharePointUser user, SharePointRoleAssignment.RoleDefinition roleDefinition, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive, bool isSharePointOnPremise)
        {
            _logger.Trace("Processing User: RoleDefinitionId: {0}", roleDefinition.Id);

            AclItem aclItem;

            // A role id with no mapping yields no entry; this lookup is done before the user's
            // identity is examined.
            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)roleDefinition.Id, isGoogle, overrideAcl, isGoogleSharedDrive);

            if (string.IsNullOrEmpty(role))
            {
                _logger.Debug("Skipping unknown RoleDefinitionId: {0}", roleDefinition.Id);
                return null;
            }

            // Handle Source User BEING an email
            if (StringUtil.IsValidEmail(user.Email))
            {
                aclItem = new AclItem { Role = role, Scope = AclItem.TypeUser, User = user.Email };
            }
            else
            {
                // Null for any login that lacks the SharePoint Online membership prefix.
                var login = GetLoginWithoutPrefix(user.LoginName);
                var invalidNtAccountMessage = string.Empty;
                // Handle Source User being an i:0#.w: domain\login or membership|
                if (string.IsNullOrEmpty(login) && isSharePointOnPremise)
                {
                    // On-premise, the full login name is tried first as an NT account, then the
                    // title.
                    login = user.LoginName;
                    if (!StringUtil.IsValidNTAccount(login))
                    {
                        // Records which fields failed validation, so the skip message below can
                        // name them, for example "LoginName,Title".
                        invalidNtAccountMessage = "LoginName,";
                    }

                    // Falls back to the title only when the login name is not a valid NT account.
                    login = StringUtil.IsValidNTAccount(login) ? login : user.Title;
                    if (!StringUtil.IsValidNTAccount(login))
                    {
                        invalidNtAccountMessage += "Title,";
                        login = null;
                    }                        

                    if (string.IsNullOrEmpty(login))
                    {
                        invalidNtAccountMessage = invalidNtAccountMessage.Trim(',');
                        _logger.Debug("Skipping user - Provided {0} are neither valid email or NTAccount. User:{1}", invalidNtAccountMessage.Trim(','), user.ToString());
                        return null;
                    }
                }
                else if (string.IsNullOrEmpty(login))
                {
                    // Handle Cloud where user is not an email and/or login is not nullorEmpty
                    _logger.Debug("Skipping user - Cannot process or validate login for user:{0}", user.ToString());
                    return null;
                }

                aclItem = new AclItem { Role = role, Scope = AclItem.TypeUser, User = login };
            }

            return aclItem;
        }

        /// <summary>
        /// A domain group is identified by its email when valid, otherwise by its title. With
        /// neither, the method returns null, even though a role was found.
        /// </summary>
        private static AclItem BuildAclForDomainGroup(SharePointUser user, SharePointRoleAssignment.RoleDefinition roleDefinition, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            _logger.Trace("Processing DomainGroup: RoleDefinitionId: {0}", roleDefinition.Id);
            AclItem aclItem = null;

            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)roleDefinition.Id, isGoogle, overrideAcl, isGoogleSharedDrive);
            if (string.IsNullOrEmpty(role))
            {
                _logger.Debug("Skipping unknown RoleDefinitionId: {0}", roleDefinition.Id);
                return null;
            }

            // Handle Source User BEING an email
            if (StringUtil.IsValidEmail(user.Email))
            {
                aclItem = new AclItem { Role = role, Scope = AclItem.TypeSecurityGroup, User = user.Email };
            }
            else if (!string.IsNullOrEmpty(user.Title))
            {
                // Handle Cloud where user is not an email and/or login is not nullorEmpty
                aclItem = new AclItem { Role = role, Scope = AclItem.TypeSecurityGroup, User = user.Title };
            }

            return aclItem;
        }

        private static AclItem BuildAclForSecurityGroup(SharePointUser user, SharePointRoleAssignment.RoleDefinition roleDefinition, bool isGoogle, bool overrideAcl, bool isGoogleSharedDrive)
        {
            // Sharing-link groups are excluded here because BuildSharingLinkAcl turns them into
            // link entries.
            if (!string.IsNullOrEmpty(user?.Title) && user.Title.Contains("SharingLinks"))
            {
                // If these have not been skipped, they are messing up ACL processing later.
                return null;
            }

            _logger.Trace("Processing SecurityGroup: RoleDefinitionId: {0}", user?.Title);

            var role = OneDriveAclHelper.GetRoleDef((RoleDefId)roleDefinition.Id, isGoogle, overrideAcl, isGoogleSharedDrive);
            if (!string.IsNullOrEmpty(role))
            {
                // Security groups are identified by login name, not by email or title.
                return new AclItem
                {
                    Role = role,
                    Scope = AclItem.TypeSecurityGroup,
                    User = user?.LoginName
                };
            }

            _logger.Debug("Skipping unknown RoleDefinitionId: {0}", roleDefinition.Id);
            return null;
        }

        public static string GetTopLevelDomainFromSharePointAdminUrl(string sharePointAdminUrl)
        {
            if (string.IsNullOrEmpty(sharePointAdminUrl))
            {
                return string.Empty;
            }

            // The Uri constructor throws for a string that is not an absolute URI.
            Uri myUri = new Uri(sharePointAdminUrl);
            string host = myUri.GetComponents(UriComponents.Host, UriFormat.UriEscaped);
            int idx = host.LastIndexOf("-admin.", StringComparison.OrdinalIgnoreCase);
            var topLevelDomainFromHost = string.Empty;
            if (idx != -1)
            {
                // The offset of 17 skips "-admin.sharepoint", so the result starts at the dot
                // before the top-level domain.
                topLevelDomainFromHost = host.Substring(idx + 17);
            }

            if (!string.IsNullOrEmpty(topLevelDomainFromHost))
            {
                return topLevelDomainFromHost;
            }

            // A host without "-admin.", or with nothing after the skipped text, fails with a
            // migration exception.
            throw new SharePointMigrationException("Failed to retrieve top level domain from SharePoint admin url: " + sharePointAdminUrl);
        }
    }
}
