/*
 * Newtonsoft.Json binding classes for the current-account response, with Root as the top-level
 * object and the other nested classes as its sub-objects. Dropbox sends union values as objects
 * whose ".tag" key names the variant, so each policy and type class exposes only Tag. Most
 * properties use snake_case names that match the JSON keys directly.
 */
using MelveVia.Migrate.Migration.Core;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{
    public class DropboxCurrentUserAccount
    {
        public class AccountType
        {
            /// <summary>
            /// The attribute is needed because ".tag" is not a valid C# identifier.
            /// </summary>
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class GroupCreationPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class Name
        {
            /// <summary>
            /// Property names equal the JSON keys, so renaming them would stop these fields from
            /// binding.
            /// </summary>
            public string given_name { get; set; }
            public string surname { get; set; }
            public string familiar_name { get; set; }
            public string display_name { get; set; }
            public string abbreviated_name { get; set; }
        }

        public class OfficeAddinPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        /// <summary>
        /// Deserialize the response into this type; the other classes are reached through its
        /// properties.
        /// </summary>
        public class Root
        {
            public string account_id { get; set; }
            public Name name { get; set; }
            public string email { get; set; }
            /// <summary>
            /// Boolean fields read as false when the key is missing.
            /// </summary>
            public bool email_verified { get; set; }
            public bool disabled { get; set; }
            public string country { get; set; }
            public string locale { get; set; }
            public string referral_link { get; set; }
            public Team team { get; set; }
            public string team_member_id { get; set; }
            public bool is_paired { get; set; }
            public AccountType account_type { get; set; }

            /// <summary>
            /// Only this property has a PascalCase name, so it needs the attribute to bind
            /// root_info.
            /// </summary>
            [JsonProperty("root_info")] public RootInfo RootInfo { get; set; }
        }

        /// <summary>
        /// Tag names the kind of root, and the root and home namespace ids are kept separately
        /// because they can differ.
        /// </summary>
        public class RootInfo
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
            public string root_namespace_id { get; set; }
            public string home_namespace_id { get; set; }
            public string home_path { get; set; }
        }

        public class SharedFolderJoinPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class SharedFolderMemberPolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        public class SharedLinkCreatePolicy
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }
        }

        /// <summary>
        /// Each policy is read only through its Tag string.
        /// </summary>
        public class SharingPolicies
        {
            public SharedFolderMemberPolicy shared_folder_member_policy { get; set; }
            public SharedFolderJoinPolicy shared_folder_join_policy { get; set; }
            public SharedLinkCreatePolicy shared_link_create_policy { get; set; }
            public GroupCreationPolicy group_creation_policy { get; set; }
        }

        /// <summary>
        /// Stays null when the JSON has no team object.
        /// </summary>
        public class Team
        {
            public string id { get; set; }
            public string name { get; set; }
            public SharingPolicies sharing_policies { get; set; }
            public OfficeAddinPolicy office_addin_policy { get; set; }
        }
    }
}
