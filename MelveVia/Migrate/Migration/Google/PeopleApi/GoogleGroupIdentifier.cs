/*
 * Holds a Google group's id, name, resource name and system-group flag as plain settable
 * properties.
 */
namespace MelveVia.Migrate.Migration.Google.PeopleApi {
    public class GoogleGroupIdentifier {
        public string Id { get; set; }
        public string Name { get; set; }
        public string ResourceName { get; set; }
        public bool IsSystemGroup { get; set; }
    }
}
