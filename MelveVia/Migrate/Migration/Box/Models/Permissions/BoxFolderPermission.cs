/*
 * Adds the can_invite_collaborator flag to item permissions, set from JSON through the attributed
 * private setter.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models.Permissions
{
    public class BoxFolderPermission : BoxItemPermission
    {
        public BoxFolderPermission()
        {
        }

        [JsonProperty("can_invite_collaborator")]
        public bool CanInviteCollaborator { get; private set; }
    }
}
