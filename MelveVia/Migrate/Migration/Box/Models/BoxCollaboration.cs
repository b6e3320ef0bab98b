using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// A collaboration on a folder or file: who it gives access to, with which role, and whether it
    /// was accepted.
    /// </summary>
    public class BoxCollaboration : BoxEntity
    {
        [JsonProperty("role")]
        public string Role { get; set; }

        /// <summary>
        /// One of the BoxCollaborationStatus values.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The user or group given access; a group has a name and no login.
        /// </summary>
        [JsonProperty("accessible_by")]
        public BoxUser AccessibleBy { get; set; }
    }

    /// <summary>
    /// The states of a collaboration as the service spells them.
    /// </summary>
    public static class BoxCollaborationStatus
    {
        public const string Accepted = "accepted";
        public const string Pending = "pending";
        public const string Rejected = "rejected";
    }
}
