/*
 * Records address book outcomes. A finished book is saved once, and it also gets a group result
 * for GoogleSuite imports when groups are enabled. Errors are written as contact export results.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using System;
using Configuration = MelveVia.Migrate.Migration.Core.Configuration;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public class OracleCommunicationsAddressBookProcessor : IOracleCommunicationsAddressBookProcessor
    {
        private Configuration _configuration;
        private UserConfiguration _userConfiguration;
        private IUserStatistics _userStatistics;

        public OracleCommunicationsAddressBookProcessor(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics)
        {
            ThrowIf.Argument.IsNull(configuration, nameof(configuration));
            ThrowIf.Argument.IsNull(userConfiguration, nameof(userConfiguration));
            ThrowIf.Argument.IsNull(userStatistics, nameof(userStatistics));

            _configuration = configuration;
            _userStatistics = userStatistics;
            _userConfiguration = userConfiguration;
        }

        public void SaveAddressBookResult(InternalAddressBook addressBook)
        {
            // A book whose Id is already stored is neither saved again nor given a group result,
            // so duplicate Ids are recorded once.
            if (!addressBook.Exists())
            {
                addressBook.Save();

                // The default address book never becomes a group, since its Name is the shared
                // folder name.
                if (_configuration.MigrationPlatformImport == MigrationPlatformImport.GoogleSuite &&
                    _configuration.CreateAddressBookGroups &&
                    addressBook.Name != Folder.ADDRESS_BOOK_FOLDERNAME)
                {
                    ItemResult.SaveGroupExportResult(_configuration, _userStatistics, addressBook.Id, _userConfiguration.ImportName, "[AddressBook] : " + addressBook.Name);
                }
            }
        }

        public void SaveAddressBookError(InternalAddressBook addressBook, Exception ex = null)
        {
            // A null book is accepted; its Id and name then come through as null.
            ItemResult.SaveContactExportResult(_configuration, _userStatistics, addressBook?.Id, _userConfiguration.ImportName, "Error AddressBook : " + addressBook?.Name, ex);
        }
    }
}
