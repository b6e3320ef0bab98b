/*
 * Reads GroupWise distribution lists and turns them into InternalSystemGroup records with cleaned
 * import names and member addresses. The configured MigrationPlatform picks the source: values
 * ordered before GWiseMESGRPC use the COM admin objects on a connected GroupWiseService, and later
 * values use the service's GroupWise 2014 calls, which take the configuration. Both paths run the
 * same way: GetGroups or GetGroup, then FromDistributionList or FromAipGroup, then the matching
 * GetMembers overload. GetMembers maps each member to an address and tries a delegate lookup when
 * the ID fails the email check. On the COM path each list and its membership are released once the
 * members are read, so a list object cannot be used afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Groups;
using NLog;

using MigrationPlatform = MelveVia.Migrate.Migration.Core.MigrationPlatformExport;
namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseGroupsExporterHelper : BaseGroupExporterHelper
    {
        private readonly Logger _logger = LogManager.GetLogger("GroupWiseGroupsExporterHelper");
        /// <summary>
        /// Replaced on every Initialize call. The COM path needs it connected before any list is
        /// read, while the REST path passes the configuration with each call.
        /// </summary>
        private GroupWiseService _service;

        public GroupWiseGroupsExporterHelper(Configuration configuration)
            : base(configuration)
        {
            // Connecting in the constructor makes a bad domain path or tree name fail at
            // construction, after Initialize has logged the error.
            Initialize();
        }

        private void Initialize()
        {
            try
            {
                _service = new GroupWiseService();

                // Only platforms ordered before GWiseMESGRPC need a live admin connection. For
                // later ones the service is created but not connected.
                if (_configuration.MigrationPlatform < MigrationPlatform.GWiseMESGRPC)
                {
                    // A non-empty admin domain path takes precedence over the domain name plus
                    // tree name.
                    if (!string.IsNullOrEmpty(_configuration.GroupwiseAdminDomainPath))
                    {
                        _service.Connect(_configuration.GroupwiseAdminDomainPath);
                    }
                    else
                    {
                        _service.ConnectByDN(_configuration.GroupWiseDomain, _configuration.GroupWiseTreeName);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Initialize GroupWise service error");
                throw;
            }
        }

        // Returns list with groups (Groupwise6) or distribution lists (Groupwise5)
        public override IEnumerable<InternalSystemGroup> GetGroups(CancellationToken? cancellationToken = null)
        {
            // Runs again before each listing, so every call to GetGroups gets a new service and,
            // on the COM path, a new connection.
            Initialize();

            if (_configuration.MigrationPlatform < MigrationPlatform.GWiseMESGRPC)
            {
                return GetGroupsAdminApi(cancellationToken);
            }
            else
            {
                return GetGroupsAdminRest(cancellationToken);
            }
        }

        /// <summary>
        /// Returns null when the COM lookup finds no list, or when the REST lookup returns null,
        /// because FromAipGroup passes null through.
        /// </summary>
        public override InternalSystemGroup GetGroup(string groupId)
        {
            InternalSystemGroup group = null;

            try
            {
                if (_configuration.MigrationPlatform < MigrationPlatform.GWiseMESGRPC)
                {
                    var dl = _service.GetGroupWiseDistributionList(groupId);
                    if (dl != null)
                    {
                        group = FromDistributionList(dl);
                    }
                }
                else
                {
                    var groupAttributes = _service.GetGroupWise2014DistributionList(_configuration, groupId);
                    group = FromAipGroup(groupAttributes);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Get group error");
                throw;
            }

            return group;
        }

        /// <summary>
        /// Maps each direct member of a COM distribution list, skipping nested lists rather than
        /// expanding them. A member whose ID fails the email check and has no delegate is dropped.
        /// The finally block releases both the membership collection and the list itself, so
        /// callers must read every other property of list before calling this.
        /// </summary>
        private List<InternalSystemGroupMember> GetMembers(Interop.AdminTypeLibrary.DistributionList list)
        {
            var groupMembers = new List<InternalSystemGroupMember>();
            Interop.AdminTypeLibrary.DLMembers dlMembers = null;

            try
            {
                dlMembers = list.Membership;
                foreach (Interop.AdminTypeLibrary.DLMember dlMember in dlMembers)
                {
                    InternalSystemGroupMember member = null;

                    // Skip nested lists
                    if (dlMember.MemberType != Interop.AdminTypeLibrary.ObjTypeConstants.OBJ_TYPE_DL)
                    {
                        // External entity
                        if (dlMember.MemberType == Interop.AdminTypeLibrary.ObjTypeConstants.OBJ_TYPE_EXT_ENTITY)
                        {
                            member = new InternalSystemGroupMember
                            {
                                MemberId = $"{dlMember.Member.Name}.{dlMember.Member.PostOffice.Name}.{dlMember.Member.Domain.Name}",
                                DirectMember = true,
                                MemberType = "MEMBER"
                            };
                        }
                        // User
                        else
                        {
                            // Any member that is neither a nested list nor an external entity is
                            // treated as a User.
                            var v2User = (Interop.AdminTypeLibrary.User)dlMember.Member;
                            // External users get their internet address built from their address
                            // format. If that throws, the error is only logged, member stays null,
                            // and the user is left out.
                            if (v2User.External)
                            {
                                try
                                {
                                    member = GetExternalEntityGroupMember((Interop.AdminTypeLibrary.User3)v2User);
                                }
                                catch (Exception e)
                                {
                                    _logger.Error(e, "Get external group member error");
                                }
                            }
                            else
                            {
                                member = new InternalSystemGroupMember
                                {
                                    MemberId = $"{dlMember.Member.Name}.{dlMember.Member.PostOffice.Name}.{dlMember.Member.Domain.Name}",
                                    DirectMember = true,
                                    MemberType = "MEMBER"
                                };
                            }
                        }
                    }

                    // An ID in name.postoffice.domain form that fails the email check is replaced
                    // by the delegate email when GetDelegate finds one. Otherwise the member is
                    // dropped, unlike the REST overload, which falls back to the import domain.
                    if (member != null)
                    {
                        // GHM-241: Migrate delegated mailbox as a group member (member@domain; name@domain)
                        if (!StringUtil.IsValidEmail(member.MemberId))
                        {
                            string delegateEmail = null;
                            if (GroupWiseUserResolver.GetDelegate(_configuration, member.MemberId, ref delegateEmail))
                            {
                                member.MemberId = delegateEmail;
                                groupMembers.Add(member);
                            }
                        }
                        else
                        {
                            groupMembers.Add(member);
                        }
                    }
                }
            }
            finally
            {
                if (dlMembers != null)
                {
                    // Final release frees the COM wrappers at once instead of waiting for garbage
                    // collection. Because list is released here too, FromDistributionList assigns
                    // Members last.
                    Marshal.FinalReleaseComObject(dlMembers);
                }

                if (list != null)
                {
                    Marshal.FinalReleaseComObject(list);
                }
            }

            return groupMembers;
        }

        /// <summary>
        /// Keeps only members whose Type is exactly USER, so nested groups and every other type are
        /// left out.
        /// </summary>
        private List<InternalSystemGroupMember> GetMembers(ApiGroup list)
        {
            var groupMembers = new List<InternalSystemGroupMember>();

            var members = _service.GetGroupWise2014GroupMembers(_configuration, list);
            foreach (var user in members)
            {
                InternalSystemGroupMember member = null;

                // Skip nested lists
                if ("USER".Equals(user.Type))
                {
                    member = new InternalSystemGroupMember
                    {
                        MemberId = $"{user.Name}.{user.PostOfficeName}.{user.DomainName}",
                        DirectMember = true,
                        MemberType = "MEMBER",
                    };
                }

                if (member != null)
                {
                    // GHM-241: Migrate delegated mailbox as a group member (member@domain; name@domain)
                    if (!StringUtil.IsValidEmail(member.MemberId))
                    {
                        string delegateEmail = null;
                        if (GroupWiseUserResolver.GetDelegate(_configuration, member.MemberId, ref delegateEmail))
                        {
                            member.MemberId = delegateEmail;
                            groupMembers.Add(member);
                        }
                        else {
                            member.MemberId = user.Name + "@" + _configuration.ImportDomain;
                            groupMembers.Add(member);
                        }
                    }
                    else
                    {
                        groupMembers.Add(member);
                    }
                }
            }

            return groupMembers;
        }

        /// <summary>
        /// Builds a lowercase import name. Letters and digits are kept, and a dot or space becomes
        /// one dot. A hyphen or underscore is kept unless the previous character is the same one,
        /// so a-_b stays a-_b. Everything else is dropped. No separator is written at the start,
        /// but one may end the result. For Sales  Team--EU the result is sales.team-eu. The name
        /// must not be null, because it is enumerated directly.
        /// </summary>
        private string GetValidGroupName(string name)
        {
            var sb = new StringBuilder();
            foreach (var nameChar in name)
            {
                // Char.IsLetterOrDigit also accepts non-ASCII letters, which pass through and are
                // lowercased with invariant rules.
                if (Char.IsLetterOrDigit(nameChar))
                {
                    sb.Append(nameChar);
                }
                else if (nameChar == '.' || nameChar == ' ')
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != '.')
                    {
                        sb.Append('.');
                    }
                }
                else if (nameChar == '-' || nameChar == '_')
                {
                    if (sb.Length > 0 && sb[sb.Length - 1] != nameChar)
                    {
                        sb.Append(nameChar);
                    }
                }
            }

            return sb.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Builds the user's internet address. The part before the @ follows the user's
        /// AddressFormat, then @ and InternetDomainName are appended and the whole string is
        /// lowercased. A format not listed leaves that part empty, giving only @ and the domain.
        /// </summary>
        private static InternalSystemGroupMember GetExternalEntityGroupMember(Interop.AdminTypeLibrary.User3 user)
        {
            var gwAddress = new StringBuilder();
            switch (user.AddressFormat)
            {
                case Interop.AdminTypeLibrary.AddressFormatConstants.FirstNameLastName:
                    gwAddress.Append(user.GivenName);
                    // The dot is written only when a given name was appended, so an empty given
                    // name yields just the surname.
                    if (gwAddress.Length > 0)
                    {
                        gwAddress.Append(".");
                    }

                    gwAddress.Append(user.Surname);
                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.FullName:
                case Interop.AdminTypeLibrary.AddressFormatConstants.Username:
                    if (user.Name != null)
                    {
                        // Spaces become dots, so a Name of Xy Zw gives xy.zw before the @.
                        gwAddress.Append(user.Name.Replace(" ", "."));
                    }

                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.FirstInitialLastName:
                    if (!string.IsNullOrEmpty(user.GivenName))
                    {
                        // Only the first letter is used: a given name of Xy and a surname of Zw
                        // give x.zw. With no given name the dot is skipped as well.
                        gwAddress.Append(user.GivenName.Substring(0, 1));
                    }

                    if (gwAddress.Length > 0)
                    {
                        gwAddress.Append(".");
                    }

                    gwAddress.Append(user.Surname);
                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.LastNameFirstName:
                    gwAddress.Append(user.Surname);
                    if (gwAddress.Length > 0)
                    {
                        gwAddress.Append(".");
                    }

                    gwAddress.Append(user.GivenName);
                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.LastName:
                    gwAddress.Append(user.Surname);
                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.UserIdWithPOName:
                    // The account ID and the post office name are joined by a dot.
                    gwAddress.Append(user.AccountID);
                    gwAddress.Append(".");
                    gwAddress.Append(user.PostOffice.Name);
                    break;
                case Interop.AdminTypeLibrary.AddressFormatConstants.UserID:
                    gwAddress.Append(user.AccountID);
                    break;
            }

            gwAddress.Append("@");
            gwAddress.Append(user.InternetDomainName);

            return new InternalSystemGroupMember
            {
                MemberId = gwAddress.ToString().ToLowerInvariant(), DirectMember = true, MemberType = "MEMBER"
            };
        }

        // Export groups (distribution lists) from API 
        private IEnumerable<InternalSystemGroup> GetGroupsAdminApi(CancellationToken? cancellationToken = null)
        {
            var groups = new List<InternalSystemGroup>();
            Interop.AdminTypeLibrary.DistributionLists groupWiseDistributionLists = null;

            try
            {
                // Cancellation is checked only before fetching and before converting. Once the
                // loop starts, every list is converted.
                cancellationToken?.ThrowIfCancellationRequested();
                groupWiseDistributionLists = _service.GetGroupWiseDistributionLists();

                cancellationToken?.ThrowIfCancellationRequested();
                foreach (Interop.AdminTypeLibrary.DistributionList list in groupWiseDistributionLists)
                {
                    // FromDistributionList releases each list through GetMembers, so the loop must
                    // not touch list after this call.
                    groups.Add(FromDistributionList(list));
                }

                return groups;
            }
            catch (Exception e)
            {
                _logger.Error(e, "Getting groups error");
                throw;
            }
            finally
            {
                if (groupWiseDistributionLists != null)
                {
                    // Releases the collection whether conversion finished or threw.
                    Marshal.FinalReleaseComObject(groupWiseDistributionLists);
                }
            }
        }

        // Export groups (distribution lists) from REST
        private IEnumerable<InternalSystemGroup> GetGroupsAdminRest(CancellationToken? cancellationToken = null)
        {
            try
            {
                // Throws GroupWiseExporterException when the server address, user name or password
                // is empty, before any request is made.
                CheckGroupWise2014Configuration();

                cancellationToken?.ThrowIfCancellationRequested();
                var items = _service.GetGroupWise2014DistributionLists(_configuration, null);

                cancellationToken?.ThrowIfCancellationRequested();
                // Select is lazy, so FromAipGroup and its per-group member requests run only when
                // the caller enumerates. That happens outside this try, so their errors are not
                // logged here and the token is not checked again.
                return items.Select(FromAipGroup);
            }
            catch (Exception e)
            {
                _logger.Error(e, "Getting groups error");
                throw;
            }
        }

        private void CheckGroupWise2014Configuration()
        {
            if (string.IsNullOrEmpty(_configuration.GroupWiseServerAddress) ||
                string.IsNullOrEmpty(_configuration.GroupwiseUserName) ||
                string.IsNullOrEmpty(_configuration.GroupwisePassword))
            {
                throw new GroupWiseExporterException("GroupWise Server Address, Username and Password are required.");
            }
        }

        /// <summary>
        /// Id and Name keep the raw group name, while ImportId holds the cleaned form. Every group
        /// gets Member as its email permission. A null input gives null.
        /// </summary>
        private InternalSystemGroup FromAipGroup(ApiGroup group)
        {
            if (group != null)
            {
                return new InternalSystemGroup
                {
                    Id = group.Name,
                    ImportId = GetValidGroupName(group.Name),
                    Name = group.Name,
                    Description = group.Description,
                    EmailPermission = GroupPermissionLevel.Member,
                    Members = GetMembers(group),
                };
            }

            return null;
        }

        private InternalSystemGroup FromDistributionList(Interop.AdminTypeLibrary.DistributionList list)
        {
            if (list != null)
            {
                // Object initializers run in order, so Name and Description are read from list
                // before the Members assignment calls GetMembers, which releases list.
                return new InternalSystemGroup
                {
                    Id = list.Name,
                    ImportId = GetValidGroupName(list.Name),
                    Name = list.Name,
                    Description = list.Description,
                    EmailPermission = GroupPermissionLevel.Member,
                    Members = GetMembers(list)
                };
            }

            return null;
        }
    }
}
