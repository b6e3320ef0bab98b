/*
 * Builds an in-memory root folder record that groups one organiser's calendar attachments, titled
 * by the configured attachments folder name, with an id derived from the organiser's email name
 * part.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Google
{
    public class GoogleAppointmentHelper
    {
        public static InternalDocument BuildAppointmentAttachmentFolder(Configuration configuration, string appointmentOrganiser)
        {
            // GetCalendarAttachmentFolderId supplies both Id and OriginalLocation, so the two
            // always match; FileBytes and AclList are empty and ParentFolders is just "root".
            var folder = new InternalDocument(configuration, StringUtil.GetEmailNamePart(appointmentOrganiser))
            {
                Id = GetCalendarAttachmentFolderId(appointmentOrganiser),
                Title = configuration.MigrateGoogleAppointmentAttachmentsFolder,
                FileName = configuration.MigrateGoogleAppointmentAttachmentsFolder,
                FileSize = 0,
                FileBytes = [],
                AclList = [],
                ParentFolders = ["root"],
                OriginalLocation = GetCalendarAttachmentFolderId(appointmentOrganiser),
                StreamType = DocumentLocationType.Calendar,
                IsFolder = true
            };
            return folder;
        }

        /// <summary>
        /// The fixed prefix keeps these ids apart from other document ids.
        /// </summary>
        public static string GetCalendarAttachmentFolderId(string userEmail)
        {
            return "%_GAAF_%_" + StringUtil.GetEmailNamePart(userEmail);
        }
    }
}
