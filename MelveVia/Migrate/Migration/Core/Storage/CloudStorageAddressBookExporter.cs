using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.Storage;
using NLog;

namespace MelveVia.Migrate.Migration.Core.Storage {
  /// <summary>
  /// Export AddressBook to CloudStorage
  /// </summary>
  public class CloudStorageAddressBookExporter : CloudStorageExporter {
    /// <summary>
    /// Create a ne instance of the CloudStorageAddressBookExporter class
    /// </summary>
    /// <param name="configuration">The application configuration</param>
    /// <param name="userConfiguration">The user configuration</param>
    /// <param name="userStatistics">The user statistics</param>
    /// <param name="storageService">Storage service instance for connecting to cloud storage.</param>
    public CloudStorageAddressBookExporter(Configuration configuration, UserConfiguration userConfiguration, IUserStatistics userStatistics, CloudStorageService storageService)
      : base(configuration, userConfiguration, userStatistics, storageService, StorageObjectType.AddressBooks) {
    }

    static readonly Logger _log = LogManager.GetLogger("CloudStorageAddressBookExporter");

    /// <summary>
    /// Populate list of available addressbooks from cloud storage
    /// </summary>
    public void ProcessAddressBooks() {
      // The status is marked in progress before listing, so it stays set even if listing throws.
      _userStatistics.UpdateStatus(AddressBookMigrationStatus, MigrationState.InProgress);

      try {
        foreach (string prefix in _storageService.BuildMetadataListPrefixes(_exportUserId, _exportDomainName, _objectType, null, null, StorageFileObjectType.None)) {
          _storageService.ListObjects(prefix, ProcessAddressBookList, true);
        }
      }
      catch (Exception ex) {
        // A stop request is rethrown without being logged as an error.
        if (!Controller.Stop) {
          _log.Error(ex, "An error occured while processing contacts");
        }

        throw;
      }
    }

    /// <summary>
    /// Process a list of addressbook entries, this can be a sublist of the
    /// complete list
    /// </summary>
    private void ProcessAddressBookList(List<InternalCloudStorageObject> list) {
      foreach (InternalCloudStorageObject obj in list) {
        ProcessAddressBook(obj);
      }
    }

    /// <summary>
    /// Process a single addressbook entry
    /// </summary>
    private void ProcessAddressBook(InternalCloudStorageObject obj) {
      // Throwing here aborts the current listing and the remaining prefixes.
      if (Controller.Stop) {
        throw new Exception(StopMessage);
      }

      InternalAddressBook addressBook = GetObjectFromMetadata<InternalAddressBook>(obj.Id);
      // Unreadable metadata skips the item with a warning instead of failing the whole run.
      if (addressBook == null) {
        _log.Warn("Unable to load AddressBook from metadata file {0}, ignoring", obj.Url);
        return;
      }

      ItemExporterBase.SaveAddressBook(_configuration, _importUserId, addressBook.Name);

      _log.Debug("ProcessAddressBook: ({0})", addressBook.Name);
    }
  }
}
