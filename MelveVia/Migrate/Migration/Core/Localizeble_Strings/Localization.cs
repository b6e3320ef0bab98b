using System.Linq;

namespace MelveVia.Migrate.Migration.Core.Localizeble_Strings
{
    /// <summary>
    /// The storage connectors' resource texts. A key names its text, words joined by "_", with "1"
    /// standing for the message's argument: "Unable_to_download_object_1" is "Unable to download
    /// object {0}".
    /// </summary>
    public static class Localization
    {
        public static string GetString(string key)
        {
            return string.Join(" ", (key ?? string.Empty).Split('_').Select(word => word == "1" ? "{0}" : word));
        }

        public static string AzureStorageUserExporter_ProcessDocuments_Error_processing_user_documents => GetString("Error_processing_user_documents");
        public static string AzureStorageUserExporter_ProcessMailboxes_Error_processing_user_mailboxes => GetString("Error_processing_user_mailboxes");
        public static string AzureStorageUserExporter_ProcessCalendars_Error_processing_user_calendars => GetString("Error_processing_user_calendars");
        public static string AzureStorageUserExporter_ProcessAddressBooks_Error_processing_user_address_books => GetString("Error_processing_user_address_books");
        public static string AzureStorageUserExporter_ProcessTasks_Error_processing_user_tasks => GetString("Error_processing_user_tasks");
        public static string AzureStorageUserExporter_ProcessNotes_Error_processing_user_notes => GetString("Error_processing_user_notes");
    }
}
