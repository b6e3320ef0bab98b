/*
 * Holds shared string constants: names for system-wide mutexes used around cache, user, OneDrive
 * and job-creation work, plus lookup keys for export URL, export scope and admin-owned objects.
 */
namespace MelveVia.Migrate.Migration.SharePoint.Common;

public class CommonConstants
{
    /// <summary>
    /// On Windows, the "Global\" prefix puts the named mutex in the global namespace, so it is
    /// shared by processes in every session.
    /// </summary>
    public const string O365_GROUP_CACHE_MUTEX = "Global\\CTS-O365GroupCacheMutex";
    public const string O365_USER_CACHE_MUTEX = "Global\\CTS-O365UserCacheMutex";
    public const string SHAREPOINT_USER_ID_CHECK = "Global\\CTS-SharePointUserMutex";
    public const string SHAREPOINT_GET_ONEDRIVE = "Global\\CTS-SharePointOneDriveMutex";
    public const string SHAREPOINT_CREATE_JOB = "Global\\CTS-SharePointCreateJobMutex";
    public const string O365_USER_OBJECTS_CACHE_MUTEX = "Global\\CTS-O365UserObjectsMutex";
    /// <summary>
    /// These last three are plain key strings, not mutex names.
    /// </summary>
    public const string SHARE_POINT_EXPORT_URL_KEY = "SharePointExportUrlKey";
    public const string SHARE_POINT_EXPORT_API_DOCUMENT_LIBRARY_SCOPE_ID_KEY = "SharePointExportApiDocumentLibraryScopeIdKey";
    public const string ADMIN_USER_OWNED_OBJECTS = "AdminUserOwnedObjects";
}
