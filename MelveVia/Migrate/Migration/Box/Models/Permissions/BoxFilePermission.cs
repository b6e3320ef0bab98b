/*
 * Adds the can_preview flag to item permissions, set from JSON through the attributed private
 * setter.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models.Permissions
{
    public class BoxFilePermission : BoxItemPermission
    {
        public BoxFilePermission()
        {
        }

        [JsonProperty("can_preview")]
        public bool CanPreview { get; private set; }
    }
}
