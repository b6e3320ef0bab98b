using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Import AddressBook to user mailbox from xml file
  /// </summary>
  public class CloudStorageAddressBookImporter : CloudStorageImporter {
    /// <summary>
    /// Create a new instance of the CloudStorageAddressBookImporter class
    /// </summary>
    /// <param name="configuration">The application configuration instance</param>
    /// <param name="userConfiguration">The user configuration instance</param>
    /// <param name="userStatistics">The user statistics instance, tracks all user migration statistics like such the success failed and current state.</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage.</param>
    public CloudStorageAddressBookImporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.AddressBooks, typeof(InternalAddressBook)) {
    }

    static readonly Logger _log = LogManager.GetLogger("CloudStorageAddressBookImporter");

    /// <summary>
    /// Retrieve all addressbooks from the database
    /// </summary>
    /// <returns>List of addressbook from the database</returns>
    public List<InternalAddressBook> GetAddressBooks() {
      var addressBooks = new List<InternalAddressBook>();

      // Only this user's address book rows are loaded, and each one is loaded by its own id.
      TableEntry[] entries = _dbAccess.GetEntries(DBConstants.USER_ID, _userId);
      foreach (TableEntry entry in entries) {
        var addressBook = new InternalAddressBook(_configuration, _userId);
        addressBook.Load(entry.Id);
        addressBooks.Add(addressBook);
      }

      return addressBooks;
    }

    /// <summary>
    /// Upload the metadata of an addressbook to cloud storage
    /// </summary>
    /// <param name="addressBook">Addressbook to upload</param>
    public void ProcessAddressBook(InternalAddressBook addressBook) {
      // Failures are logged with the address book id and then rethrown to the caller.
      try {
        _log.Debug("ProcessAddressBook ({0})", addressBook.Id);

        // Address books upload only a JSON metadata object, with no content file.
        CloudStorageContentReferences contentReferences = BuildContentReferences(false, addressBook.Id, StorageObjectType.AddressBooks, null);
        using (Stream jsonStream = _storageService.GenerateJsonMetaDataStream(addressBook)) {
          _storageService.UploadObject(contentReferences.Json, jsonStream);
        }
      }
      catch (Exception ex) {
        _log.Error(ex, "Failed to process AddressBook {0}", addressBook.Id);
        throw;
      }
    }
  }
}
