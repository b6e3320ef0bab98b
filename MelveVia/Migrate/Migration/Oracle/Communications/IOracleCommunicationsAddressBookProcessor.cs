/*
 * Declares how an address book's outcome is reported, either as a saved result or as an error.
 */
using System;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public interface IOracleCommunicationsAddressBookProcessor
    {
        void SaveAddressBookResult(InternalAddressBook addressBook);

        /// <summary>
        /// The exception defaults to null, so an error can be recorded without one.
        /// </summary>
        void SaveAddressBookError(InternalAddressBook addressBook, Exception ex = null);
    }
}
