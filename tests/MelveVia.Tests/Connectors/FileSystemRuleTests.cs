using System;
using System.Collections.Generic;
using System.Linq;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.FileSystem;
using Xunit;

namespace MelveVia.Tests.Connectors
{
    // The file-system export's ACL rules: identities written as DOMAIN\user, and the
    // well-known accounts a migration leaves out of an item's permissions.
    public class FileSystemRuleTests
    {
        [Fact]
        public void Acl_identities_lose_their_domain_but_keep_a_bare_trailing_backslash()
        {
            // The resolver is given an empty principal dictionary, and identity extraction still
            // works with it.
            var helper = new AclExpansionHelper(new ActiveDirectoryGroupResolver(new Dictionary<string, ActiveDirectoryPrincipal>()));

            Assert.Equal("jdoe", helper.ExtractIdentityFromAclUser(@"CORP\jdoe"));
            // With nothing after the backslash, the input comes back whole rather than as an empty
            // name.
            Assert.Equal(@"CORP\", helper.ExtractIdentityFromAclUser(@"CORP\"));
        }

        [Fact]
        public void Denied_accounts_are_removed_by_full_or_simple_identity_and_counted()
        {
            var items = new List<AclItem>
            {
                new() { User = @"NT AUTHORITY\SYSTEM" },
                new() { User = @"BUILTIN\Administrators" },
                new() { User = "jdoe@corp.example" },
                new() { User = @"CORP\asmith" },
            };
            // The set ignores case. "system" matches the bare name of NT AUTHORITY\SYSTEM, while
            // the Administrators entry matches in full.
            var denied = new HashSet<string>(StringComparer.OrdinalIgnoreCase) { "system", @"BUILTIN\Administrators" };

            // Two entries are removed and the rest keep their order. An empty denied set removes
            // nothing and returns 0.
            Assert.Equal(2, AclExpansionHelper.FilterDeniedUserAces(items, denied));
            Assert.Equal(new[] { "jdoe@corp.example", @"CORP\asmith" }, items.Select(i => i.User));
            Assert.Equal(0, AclExpansionHelper.FilterDeniedUserAces(items, new HashSet<string>()));
        }
    }
}
