/*
 * Maps one page of the Dropbox team-member listing: the members, each with a profile and role
 * typed from DropboxUserProfile, plus a cursor and a has_more flag used for paging.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{

    /// <summary>
    /// Dropbox TeamMember Json class
    /// </summary>
    public class DropboxTeamMember
    {
        public class Member
        {
            [JsonProperty("profile")]
            public DropboxUserProfile.Profile Profile { get; set; }

            [JsonProperty("role")]
            public DropboxUserProfile.Role Role { get; set; }
        }

        public class TeamMembers
        {
            /// <summary>
            /// Null if the "members" key is absent.
            /// </summary>
            [JsonProperty("members")]
            public List<Member> Members { get; set; }

            [JsonProperty("cursor")]
            public string Cursor { get; set; }

            /// <summary>
            /// A missing key reads as false, so absence looks like the last page.
            /// </summary>
            [JsonProperty("has_more")]
            public bool HasMore { get; set; }
        }
    }
}
