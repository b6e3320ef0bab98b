/*
 * Folder metadata with team-folder flags read from snake_case keys; IsInherit and AccessType have
 * no attribute and bind only to keys bearing their own names.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Dropbox.Models.V2
{
    public class DropboxFolderMetadata
    {
        [JsonProperty("is_inside_team_folder")]
        public bool IsInsideTeamFolder { get; set; }

        [JsonProperty("is_team_folder")]
        public bool IsTeamFolder { get; set; }

        public bool IsInherit { get; set; }

        public string AccessType { get; set; }
    }
}
