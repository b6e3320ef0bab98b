/*
 * How to treat an address with no match: replace its domain, or keep the original.
 */
using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    public enum NonMatchedAddressReplacementBehaviour
    {
        [Description("Replace Domains")]
        ReplaceDomain,
        [Description("Retain Original Address")]
        LeaveOriginal
    }
}
