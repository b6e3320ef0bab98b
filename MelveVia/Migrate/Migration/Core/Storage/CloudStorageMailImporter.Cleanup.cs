using System;
using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Core.Storage
{
    // The clean-up that the failed upload of a message calls.
    public partial class CloudStorageMailImporter
    {
        /// <summary>
        /// Deletes the objects a failed message upload already wrote (its content, its JSON), so
        /// no half of the message stays in storage to be taken for a migrated one. A delete that
        /// fails is logged and skipped: the upload's own error is the one that is rethrown.
        /// </summary>
        private void MaybeCleanupUploadedObjects(string messageId, List<string> objectsUploaded)
        {
            if (objectsUploaded == null || objectsUploaded.Count == 0)
            {
                return;
            }

            foreach (string objectName in objectsUploaded)
            {
                try
                {
                    _storageService.DeleteObject(objectName);
                    _log.Debug("Removed {0} of the failed message {1}", objectName, messageId);
                }
                catch (Exception ex)
                {
                    _log.Warn(ex, "Could not remove {0} of the failed message {1}", objectName, messageId);
                }
            }
        }
    }
}
