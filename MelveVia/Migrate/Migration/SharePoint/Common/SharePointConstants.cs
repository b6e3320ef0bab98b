/*
 * Shared constants for SharePoint and OneDrive work: internal field and property names read from
 * list items and folders, site web template names, object type codes, CAML view and field XML
 * format strings, error and warning texts, limits and claim prefixes. Nothing here runs; other
 * code reads these values by name.
 */
using System;

namespace MelveVia.Migrate.Migration.SharePoint.Common;

public static class SharePointConstants
{
    /// <summary>
    /// The error code is kept as text, not as a number. It pairs with the storage-limit message
    /// that follows.
    /// </summary>
    public const string EXCEEDED_MAXIMUM_FILE_STORAGE_LIMIT_ERROR_CODE = "-2147023080";

    public const string EXCEEDED_MAXIMUM_FILE_STORAGE_LIMIT_MESSAGE =
        "This site has exceeded its maximum file storage limit. To free up space, delete files you don't need and empty the recycle bin.";

    /// <summary>
    /// Web template names have the form name#configuration, as SharePoint reports them for a site.
    /// </summary>
    public const string SHARE_POINT_APP_CATALOG_TEMPLATE = "APPCATALOG#0";

    public const string SHARE_POINT_GROUP_TEMPLATE = "GROUP#0";

    public const string SHARE_POINT_SEARCH_TEMPLATE = "SRCHCEN#0";

    public const string USER_ACTIVE_STATUS_KEY = "Active";

    public const string USER_EMAIL_KEY = "EMail";

    public const string IS_SITE_ADMIN = "IsSiteAdmin";

    public const string SM_TOTAL_KEY = "SMTotalFileCount";

    public const string FORWARD_SLASH = "/";

    public const char FORWARD_SLASH_CHAR = '/';

    /// <summary>
    /// The slash as a one-element char array, the shape that String.Split overloads taking a char
    /// array expect. Being a static readonly array rather than a const, it is one shared instance.
    /// </summary>
    public static readonly char[] FolderSeparators = { '/' };

    /// <summary>
    /// Composite format with seven arguments. {1} fills both Name and StaticName, {0} is the ID,
    /// {2} DisplayName, {3} Type, {4} ShowInEditForm, {5} Description and {6} ShowInVersionHistory.
    /// Values are inserted raw between single quotes.
    /// </summary>
    public const string FIELD_TEMPLATE =
        "<Field ID='{0}' Name='{1}' StaticName='{1}' DisplayName='{2}' Type='{3}' ShowInEditForm='{4}' Description='{5}' ShowInVersionHistory='{6}'/>";

    /// <summary>
    /// The folder and file codes differ only by value, 1 for folders and 0 for files.
    /// </summary>
    public const int FOLDER_OBJECT_TYPE = 1;

    public const int FILE_OBJECT_TYPE = 0;

    public const string ONEDRIVE_LIST_UNIQUE_SOURCE_REF_PROPERTY = "ListUniqueSourceRef";

    /// <summary>
    /// {0} takes the user named in the message.
    /// </summary>
    public const string ONEDRIVE_INVALID_MESSAGE =
        "{0} does not appear to have OneDrive enabled. Please check https://admin.microsoft.com/Adminportal/Home?source=applauncher#/users";

    public const string ONEDRIVE_INVALID = "Person.aspx";

    /// <summary>
    /// Stands for a user whose OneDrive is not there (yet), in place of its address.
    /// </summary>
    public const string NoOneDrive = "NoOneDrive";

    /// <summary>
    /// The scope taken for a user or group named without a domain.
    /// </summary>
    public const string OwnerSuffix = "owner";

    /// <summary>
    /// The result text of a file uploaded in chunks.
    /// </summary>
    public const string UploadFileChunk = "UploadFileChunk";

    /// <summary>
    /// The web template of the team sites and subsites the import creates: a team site without an
    /// Office 365 group (the original read it from the application's settings).
    /// </summary>
    public const string MigrationTeamSiteTemplate = "STS#3";

    public const int ONEDRIVE_DEFAULT_LIBRARY_BASE_TEMPLATE = 700;

    public const string ONEDRIVE_ITEM_CREATED = "Created";

    public const string ONEDRIVE_ITEM_MODIFIED = "Modified";

    public const string ONEDRIVE_ITEM_AUTHOR = "Author";

    public const string ONEDRIVE_ITEM_EDITOR = "Editor";

    public const string ONEDRIVE_UNIQUE_SOURCE_REF_FIELD = "UniqueSourceRef";

    public const string ONEDRIVE_ORIGIN_ID_FIELD = "CloudMigratorOriginId";

    public const string ONEDRIVE_FILE_HASH_FIELD = "FileHash";

    public const string ONEDRIVE_ITEM_DESCRIPTION = "_ExtendedDescription";

    public const string ONEDRIVE_ITEM_TITLE = "Title";

    public const string PROPERTY_VERSION = "CloudMigratorVersion";

    /// <summary>
    /// The _x0020_ sequence is how SharePoint encodes a space in an internal field name, so this is
    /// "HTML File Type" and the next one is "File Type".
    /// </summary>
    public const string HTML_FILE_TYPE = "HTML_x0020_File_x0020_Type";

    public const string FILE_TYPE = "File_x0020_Type";

    public const string ONENOTE_NOTEBOOK = "OneNote.Notebook";

    public const string ONEDRIVE_ENCODED_ABSOLUTE_URL = "EncodedAbsUrl";

    public const string ENTITY_TYPE_NAME = "Documents";

    public const string FOLDER_DOCUMENTS = "Documents";

    public const string METADATA_KEY_PERSONAL_SPACE = "PersonalSpace";

    public const string SITE_STATUS_PROVISIONING = "SPSSITEERROR";

    /// <summary>
    /// Maximum URL length, counted in characters.
    /// </summary>
    public const int ONEDRIVE_MAX_URL_LENGTH = 400;

    public const string ONEDRIVE_SHARED_WITH_DETAILS = "SharedWithDetails";

    public const int GUEST_PERMISSION_ROLE_ID = 1073741825;

    public const string UNIQUE_ID = "UniqueId";

    public const string PARENT_UNIQUE_ID = "ParentUniqueId";

    public const string HAS_UNIQUE_ROLE_ASSIGNMENTS = "HasUniqueRoleAssignments";

    public const string SERVER_URL = "ServerUrl";

    public const string ITEM_ID = "Id";

    public const string SHAREPOINT_SHORT_CUT = "AddToOneDrive.MountPoint";

    public const string SHAREPOINT_URL = "url";

    public const string ENCODED_ABS_URL = "EncodedAbsUrl";

    public const string TEAM_METADATA_LIST_ITEM_ID = "ID";

    public const string TEAM_METADATA_SOURCE_ID = "TeamMetadataSourceId";

    public const string TEAM_METADATA_DESTINATION_ID = "TeamMetadataDestinationId";

    public const string TEAM_METADATA_ITEM_TYPE = "TeamMetadataItemType";

    public const string TEAM_METADATA_ADDITIONAL_DATA = "TeamMetadataAdditionalData";

    /// <summary>
    /// 5000 matches the SharePoint list view threshold, the item count above which queries need
    /// paging or indexed filters.
    /// </summary>
    public const int SHAREPOINT_ITEMS_LIMIT = 5000;

    /// <summary>
    /// Verbatim CAML view. {0} takes OrderBy FieldRef elements, {1} takes ViewFields FieldRef
    /// elements such as those built from FIELD_BASIC_TEMPLATE, and {2} the page size. Scope
    /// RecursiveAll returns items from every subfolder, and Paged TRUE lets results be read page by
    /// page.
    /// </summary>
    public const string READ_LIST_ITEMS_TEMPLATE = @"<View Scope='RecursiveAll'>
            <Query>
                <OrderBy Override='TRUE'>
                {0}
                </OrderBy>
            </Query>
            <ViewFields>
                {1}
            </ViewFields>
            <RowLimit Paged='TRUE'>{2}</RowLimit>
        </View>";

    /// <summary>
    /// {0} is a field's internal name; several of these are concatenated to fill the slots of
    /// READ_LIST_ITEMS_TEMPLATE.
    /// </summary>
    public const string FIELD_BASIC_TEMPLATE = "<FieldRef Name='{0}'/>";

    /// <summary>
    /// Claim-encoded login prefixes; an identifier is appended after the final bar.
    /// </summary>
    public const string C_OC_FEDERATED_DIRECTORY_CLAIM_PROVIDER = "c:0o.c|federateddirectoryclaimprovider|";

    public const string C_TC_TENANT = "c:0t.c|tenant|";
}
