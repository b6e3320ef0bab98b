/*
 * Maps the Dropbox member-listing JSON of a shared item: users, groups and invitees, each paired
 * with an access type, plus a cursor. The nested detail types are also used as the element types
 * of the member lists on DropboxListFolder.ListFolderEntry. Each single-field type with a ".tag"
 * key keeps the union tag of the JSON as a raw string, so callers compare strings to tell the
 * variants apart.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{
    /// <summary>
    /// Dropbox ListMembers Response
    /// </summary>
    public class DropboxListMembers
    {
        [JsonProperty("users")]
        public IList<UserDetail> Users { get; set; }

        [JsonProperty("groups")]
        public IList<GroupDetail> Groups { get; set; }

        [JsonProperty("invitees")]
        public IList<InviteeDetail> Invitees { get; set; }

        /// <summary>
        /// Continuation token, kept as an opaque string; null if the key is absent.
        /// </summary>
        [JsonProperty("cursor")]
        public string Cursor { get; set; }

        /// <summary>
        /// Holds the access level as the raw tag string; no set of allowed values is enforced.
        /// </summary>
        public class AccessType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class Group
        {
            [JsonProperty("group_name")]
            public string GroupName { get; set; }

            [JsonProperty("group_id")]
            public string GroupId { get; set; }

            /// <summary>
            /// Non-nullable, so a missing key reads as 0.
            /// </summary>
            [JsonProperty("member_count")]
            public int MemberCount { get; set; }

            [JsonProperty("group_management_type")]
            public GroupManagementType GroupManagementType { get; set; }

            [JsonProperty("group_type")]
            public GroupType GroupType { get; set; }

            [JsonProperty("is_owner")]
            public bool IsOwner { get; set; }

            [JsonProperty("same_team")]
            public bool SameTeam { get; set; }
        }

        public class GroupDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("group")]
            public Group Group { get; set; }

            /// <summary>
            /// Serializes the access type and nested group together.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        public class GroupManagementType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class GroupType
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class Invitee
        {
            [JsonProperty("email")]
            public string Email { get; set; }
        }

        /// <summary>
        /// An invitee is identified only by email, with no account id.
        /// </summary>
        public class InviteeDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("invitee")]
            public Invitee Invitee { get; set; }
        }

        public class User
        {
            [JsonProperty("account_id")]
            public string AccountId { get; set; }

            [JsonProperty("same_team")]
            public bool SameTeam { get; set; }

            [JsonProperty("team_member_id")]
            public string TeamMemberId { get; set; }

            /// <summary>
            /// Has no JSON name, so it stays null unless the JSON has a key matching "MemberEmail"
            /// ignoring case or code assigns it.
            /// </summary>
            public string MemberEmail { get; set; }

            /// <summary>
            /// The output includes MemberEmail, so a value assigned after deserialization also
            /// appears.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }

        }

        /// <summary>
        /// Pairs one user with the access level that user holds.
        /// </summary>
        public class UserDetail
        {
            [JsonProperty("access_type")]
            public AccessType AccessType { get; set; }

            [JsonProperty("user")]
            public User User { get; set; }
        }
    }
}
