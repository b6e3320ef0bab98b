/*
 * Maps the Dropbox shared-folder listing JSON onto typed objects with Newtonsoft.Json. It derives
 * from DropboxList, like the folder listing. Each entry describes one shared folder: the caller's
 * access type, team-folder flags, policies, owning team, path, ids and invitation time. Policies
 * and access levels arrive as ".tag" unions and are kept as raw strings in small wrapper types.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// Dropbox Shared List Result
    /// </summary>
    public class DropboxSharedListFolder : DropboxList
    {
        /// <summary>
        /// A concrete List here, unlike the IList used by the folder listing; null if "entries" is
        /// absent.
        /// </summary>
        [JsonProperty("entries")]
        public List<SharedEntry> Entries { get; set; }

        public class AccessType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class AclUpdatePolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class MemberPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class OwnerTeam
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }

        /// <summary>
        /// Holds both the configured member policy and the resolved one as separate tags, along
        /// with the ACL update and shared-link policies.
        /// </summary>
        public class Policy
        {
            [JsonProperty("member_policy")]
            public MemberPolicy MemberPolicy { get; set; }

            [JsonProperty("resolved_member_policy")]
            public ResolvedMemberPolicy ResolvedMemberPolicy { get; set; }

            [JsonProperty("acl_update_policy")]
            public AclUpdatePolicy AclUpdatePolicy { get; set; }

            [JsonProperty("shared_link_policy")]
            public SharedLinkPolicy SharedLinkPolicy { get; set; }
        }

        public class ResolvedMemberPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        /// <summary>
        /// One shared folder; ParentSharedFolderId holds the id of the enclosing shared folder when
        /// there is one.
        /// </summary>
        public class SharedEntry
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            /// <summary>
            /// Non-nullable flags, so missing keys read as false.
            /// </summary>
            [JsonProperty("is_team_folder")]
            public bool IsTeamFolder { get; set; }

            [JsonProperty("is_inside_team_folder")]
            public bool IsInsideTeamFolder { get; set; }

            [JsonProperty("policy")]
            public Policy Policy { get; set; }

            [JsonProperty("owner_team")]
            public OwnerTeam OwnerTeam { get; set; }

            /// <summary>
            /// Only "path_lower" is mapped; this type has no display-case path.
            /// </summary>
            [JsonProperty("path_lower")]
            public string PathLower { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("shared_folder_id")]
            public string SharedFolderId { get; set; }

            [JsonProperty("parent_shared_folder_id")]
            public string ParentSharedFolderId { get; set; }

            /// <summary>
            /// Elements are typed as object, so Newtonsoft leaves each one as a raw JSON token for
            /// callers to inspect.
            /// </summary>
            [JsonProperty("permissions")]
            public IList<object> Permissions { get; set; }

            /// <summary>
            /// Non-nullable: a missing key gives DateTime.MinValue, and an explicit JSON null fails
            /// deserialization.
            /// </summary>
            [JsonProperty("time_invited")]
            public DateTime TimeInvited { get; set; }

            [JsonProperty("preview_url")]
            public string PreviewUrl { get; set; }
        }

        public class SharedLinkPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }
    }
}
