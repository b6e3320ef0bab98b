/*
 * One flat row of a distribution-list export, used both for a group and for each of its members.
 */
namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupWiseDLMember
    {
        /// <summary>
        /// Group marks the row for the list itself, and Member rows carry the member's address-book
        /// fields plus the group's address in Group.
        /// </summary>
        public DLMemberType Type { get; set; }
        public string? DisplayName { get; set; }
        public string? Address { get; set; }
        public string? AddressType { get; set; }
        public string? Group { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? Po { get; set; }
        public string? Domain { get; set; }
        public string? NetworkId { get; set; }
        public string? UserId { get; set; }
        public string? InternetDomain { get; set; }
        public string? ObjectType { get; set; }
        public string? GUID { get; set; }
        public string? ExternalGUID { get; set; }
    }
}
