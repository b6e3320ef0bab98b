/*
 * Defines the string names for access-control scopes, from single users through groups and domains
 * to anyone, and the three roles reader, writer and owner. The domainWithLink and anyoneWithLink
 * values mark link-based variants of the domain and anyone scopes.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class AclConstants
    {
        public const string ScopeGroup = "group";
        public const string ScopeSecurityGroup = "securitygroup";
        public const string ScopeMailSecurityGroup = "mailsecuritygroup";
        public const string ScopeSharePointGroup = "sharepointgroup";
        public const string ScopeUser = "user";
        public const string ScopeDomain = "domain";
        public const string ScopeAnyone = "anyone";
        public const string ScopeDomainWithLink = "domainWithLink";
        public const string ScopeAnyoneWithLink = "anyoneWithLink";
        public const string ReaderRole = "reader";
        public const string WriterRole = "writer";
        public const string OwnerRole = "owner";
    }
}
