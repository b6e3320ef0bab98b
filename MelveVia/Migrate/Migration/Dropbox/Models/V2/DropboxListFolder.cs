/*
 * Maps Dropbox folder-listing JSON onto typed objects with Newtonsoft.Json, where the listing
 * holds entries and each entry describes one file or folder. Each entry also has properties with
 * no JSON name attached (team-folder flags, member lists, parent folder id, access type, inherit
 * flag), which are set by assignment rather than by the snake_case keys of the response. Extension
 * and ParentPath are computed from PathDisplay on each read. ToString dumps the whole entry as
 * JSON.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{

    /// <summary>
    /// Dropbox ListFolder Response
    /// </summary>
    public class DropboxListFolder : DropboxList
    {
        /// <summary>
        /// Stays null if the response has no "entries" key.
        /// </summary>
        [JsonProperty("entries")]
        public IList<ListFolderEntry> Entries { get; set; }

        public class ListFolderEntry
        {
            [JsonProperty(".tag")]
            public string Tag { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("path_lower")]
            public string PathLower { get; set; }

            [JsonProperty("path_display")]
            public string PathDisplay { get; set; }

            [JsonProperty("id")]
            public string Id { get; set; }

            /// <summary>
            /// Nullable, so a missing key stays null and is not read as false.
            /// </summary>
            [JsonProperty("is_downloadable")]
            public bool? IsDownloadable { get; set; }

            /// <summary>
            /// Non-nullable, so a missing key reads as false.
            /// </summary>
            [JsonProperty("has_explicit_shared_members")]
            public bool HasExplicitSharedMembers { get; set; }

            [JsonProperty("sharing_info")]
            public SharingInfo SharingInfo { get; set; }

            /// <summary>
            /// Both timestamps are nullable, so a missing key stays null instead of
            /// DateTime.MinValue.
            /// </summary>
            [JsonProperty("client_modified")]
            public DateTime? ClientModified { get; set; }

            [JsonProperty("server_modified")]
            public DateTime? ServerModified { get; set; }

            [JsonProperty("rev")]
            public string Rev { get; set; }

            [JsonProperty("size")]
            public long? Size { get; set; }

            /// <summary>
            /// Bound to the "content_hash" key even though the property is named Hash.
            /// </summary>
            [JsonProperty("content_hash")]
            public string Hash { get; set; }

            /// <summary>
            /// These have no JsonProperty, so Newtonsoft only binds a key that matches the property
            /// name ignoring case; "is_team_folder" would not bind here.
            /// </summary>
            public bool IsInsideTeamFolder { get; set; }
            public bool IsTeamFolder { get; set; }

            /// <summary>
            /// Starts as an empty list rather than null, so members can be added without a null
            /// check.
            /// </summary>
            public List<DropboxListMembers.UserDetail> Users { get; set; } = new List<DropboxListMembers.UserDetail>();
            public List<DropboxListMembers.GroupDetail> Groups { get; set; } = new List<DropboxListMembers.GroupDetail>();
            public List<DropboxListMembers.InviteeDetail> Invitees { get; set; } = new List<DropboxListMembers.InviteeDetail>();

            /// <summary>
            /// Recomputed through DropboxHelper.GetParent on every read; nothing is stored, so it
            /// always follows the current PathDisplay.
            /// </summary>
            public string ParentPath => DropboxHelper.GetParent(PathDisplay);

            public string ParentFolderId { get; set; }

            /// <summary>
            /// Returns the text from the last dot of the final name in the display path, dot included;
            /// "/a/report.pdf" gives ".pdf".
            /// </summary>
            public string Extension
            {
                get
                {
                    // A null or empty path gives an empty string, not an exception.
                    if (string.IsNullOrEmpty(PathDisplay))
                    {
                        return string.Empty;
                    }

                    // A dot only counts when it comes after the last slash, so "/v1.2/readme"
                    // gives an empty string.
                    if (PathDisplay.LastIndexOf(".") <= PathDisplay.LastIndexOf("/"))
                    {
                        return string.Empty;
                    }
                    else if (!"folder".Equals(this.Tag))
                    {
                        // Only the last dot counts: "/a/archive.tar.gz" gives ".gz".
                        return this.PathDisplay.Substring(this.PathDisplay.LastIndexOf("."));
                    }

                    return string.Empty;
                }

            }

            public bool IsTeamSpace { get; set; }

            public string AccessType { get; set; }

            /// <summary>
            /// Defaults to true when nothing assigns it.
            /// </summary>
            public bool IsInherit { get; set; } = true;

            /// <summary>
            /// Get-only properties are serialized too, so the output includes ParentPath and
            /// Extension.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        /// <summary>
        /// Sharing details of an entry; SharedFolderId and ParentSharedFolderId use the same JSON
        /// names as the fields of a shared-folder listing entry.
        /// </summary>
        public class SharingInfo
        {
            [JsonProperty("read_only")]
            public bool ReadOnly { get; set; }

            [JsonProperty("shared_folder_id")]
            public string SharedFolderId { get; set; }

            [JsonProperty("parent_shared_folder_id")]
            public string ParentSharedFolderId { get; set; }

            [JsonProperty("no_access")]
            public bool NoAccess { get; set; }
        }
    }
}
