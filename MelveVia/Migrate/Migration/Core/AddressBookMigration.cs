/*
 * Each address-book choice has no explicit value, so it takes its position number from zero
 * upward, and inserting or reordering members changes those numbers.
 */
namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// Which address books a GroupWise or Notes migration takes.
    /// </summary>
    public enum AddressBookMigration
    {
        AllAddressBooks,
        SystemAddressBooks,
        PrivateAddressBooks,
        PrivateAndContactSets,
        PrivateAndContactSets_Sharing1,
        PrivateAndContactSets_Sharing2,
        ContactSetsOnly,
        /// <summary>
        /// The upper-case members continue the same numbering, so USERONLY is 7 and
        /// USERIMPORTEDSERVERANDOTHERSERVERS is 13.
        /// </summary>
        USERONLY,
        IMPORTEDSERVER,
        OTHERSERVERS,
        USERANDIMPORTEDSERVER,
        USERANDOTHERSERVERS,
        IMPORTEDSERVERANDOTHERSERVERS,
        USERIMPORTEDSERVERANDOTHERSERVERS
    }
}
