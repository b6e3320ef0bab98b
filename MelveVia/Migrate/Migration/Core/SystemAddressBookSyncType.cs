using System.ComponentModel;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which directory data is synced into the address book.
    /// </summary>
    public enum SystemAddressBookSyncType
    {
        [Description("Domain Profiles")]
        Profiles,
        [Description("Shared Contacts")]
        SharedContacts,
        [Description("Domain Profiles and Shared Contacts")]
        Both,

        // Other spellings that callers use for the values above.
        Contacts = SharedContacts,
        ProfilesAndContacts = Both,
    }
}
