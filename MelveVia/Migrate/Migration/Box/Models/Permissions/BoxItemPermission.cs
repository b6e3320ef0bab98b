using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models.Permissions
{
    /// <summary>
    /// What the requesting user may do with an item; each stays false when its key is absent.
    /// </summary>
    public class BoxItemPermission
    {
        [JsonProperty("can_download")]
        public bool CanDownload { get; private set; }

        [JsonProperty("can_upload")]
        public bool CanUpload { get; private set; }

        [JsonProperty("can_rename")]
        public bool CanRename { get; private set; }

        [JsonProperty("can_delete")]
        public bool CanDelete { get; private set; }

        [JsonProperty("can_share")]
        public bool CanShare { get; private set; }

        [JsonProperty("can_set_share_access")]
        public bool CanSetShareAccess { get; private set; }
    }
}
