/*
 * User or resource record from the REST list and member endpoints, which callers map into
 * GroupWiseUser.
 */
namespace MelveVia.Migrate.Migration.GroupWise
{
    public class ApiUser
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? GivenName { get; set; }
        public string? Surname { get; set; }
        public string? PostOfficeName { get; set; }
        public string? DomainName { get; set; }
        public string? Type { get; set; }
    }
}
