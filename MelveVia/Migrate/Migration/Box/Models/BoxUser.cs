/*
 * Holds a user's name, login and role, which Newtonsoft.Json fills through the private setters
 * named by the Field constants.
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    public class BoxUser : BoxEntity
    {
        public const string FieldName = "name";
        public const string FieldLogin = "login";
        public const string FieldRole = "role";

        public BoxUser()
        {
        }

        [JsonProperty(FieldName)]
        public string Name { get; private set; }

        [JsonProperty(FieldLogin)]
        public string Login { get; private set; }

        [JsonProperty(FieldRole)]
        public string Role { get; private set; }

    }
}
