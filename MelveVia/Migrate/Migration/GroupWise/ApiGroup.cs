/*
 * Holds a group record from the admin REST service and builds that group's REST path from its
 * domain, post office and name.
 */
namespace MelveVia.Migrate.Migration.GroupWise
{
    public class ApiGroup
    {
        public string? Id { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public string? PostOfficeName { get; set; }
        public string? DomainName { get; set; }

        /// <summary>
        /// A null part becomes an empty segment. For example, domain dom1, post office po1 and name
        /// sales give domains/dom1/postoffices/po1/groups/sales.
        /// </summary>
        public string UrlPath { get { return string.Format("domains/{0}/postoffices/{1}/groups/{2}", DomainName, PostOfficeName, Name); } }
    }
}
