/*
 * Kind of stub archive product, with each product's full name as display text.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum StubArchiveType
    {
        [Description("Enterprise Vault")]
        EV,
        [Description("Enterprise Archive Solution")]
        EAS,
        [Description("EMC SourceOne")]
        S1
    }
}
