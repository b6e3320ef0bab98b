/*
 * Decides whether a GroupWise mail message is migrated. Outgoing messages in the sent folder are
 * rejected unless every folder is being migrated.
 */
using System;
using MelveVia.Migrate.Migration.Core;
using Interop.GroupwareTypeLibrary;
using NLog;

namespace MelveVia.Migrate.Migration.GroupWise
{
    public class GroupwiseHelper
    {
        internal static bool CanProcessMailMessage(Configuration configuration, Folder6 folder, Message2 message, ILogger logger)
        {
            // All three conditions must hold for a skip; any other message is processed.
            if (configuration.MigrationFolders != MigrationFolders.All && folder.ObjType == FolderTypeConstants.TYPE_SENT &&
                message.BoxType == MessageBoxTypeConstants.MESSAGE_BOX_OUT)
            {
                logger.Debug(
                    String.Format("Skipping outgoing message in mailbox with ID: {0}. Migration Folders option is not set to 'All' but mailbox queries can include these items by default.", GroupWiseItemExporter.GetMessageID(message)));
                return false;
            }

            return true;
        }
    }
}
