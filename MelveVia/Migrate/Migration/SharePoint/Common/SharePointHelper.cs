/*
 * Converts loaded SharePoint client object model objects (lists, files, users, groups and person
 * properties) into the program's own model types, and builds list-relative and encoded paths.
 * BuildInternalSharePointLists maps each list through BuildInternalSharePointList. List schema XML
 * goes through GetCustomFields, which keeps only user-facing fields of a few simple types. The
 * _cloudMigratorFields dictionary is used in opposite ways by the two: list mapping can keep only
 * its names, while custom-field extraction drops them. The path helpers trim slashes so callers
 * can pass folders with or without leading and trailing ones.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.InternalObjects;
using MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom;
using Microsoft.SharePoint.Client;
using Microsoft.SharePoint.Client.UserProfiles;
using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace MelveVia.Migrate.Migration.SharePoint.Common
{
    public static partial class SharePointHelper
    {
        public const string FIELD_TYPE_TEXT = "Text";
        public const string FIELD_TYPE_NOTE = "Note";
        public const string FIELD_TYPE_BOOLEAN = "Boolean";
        public const string FIELD_TYPE_DATETIME = "DateTime";
        public const string FIELD_TYPE_NUMBER = "Number";
        private static readonly Logger _logger = LogManager.GetLogger(nameof(SharePointHelper));
        /// <summary>
        /// Keys are internal names of the migrator's own list fields, and values are their display
        /// names. The keys are matched case-sensitively.
        /// </summary>
        private static readonly Dictionary<string, string> _cloudMigratorFields = new Dictionary<string, string>()
        {
            { "CloudMigratorSourceId", "Cloud Source ID" },
            { "CloudMigratorSourceLocation", "Cloud Source Location" },
            { "CloudMigratorTargetId", "Cloud Target ID" },
            { "CloudMigratorImportTimestamp", "Cloud Import Timestamp" },
            { "CloudMigratorAdditionalData", "Cloud Migrator Additional Data" },
            { "CloudMigratorType", "Cloud Migrator Import Type" },
            { "CloudMigratorHash", "Cloud Plan Hash" },
            { "CloudMigratorHashValue", "Cloud Value Hash" }
        };

        /// <summary>
        /// Field types GetCustomFields accepts. They are the same values as the FIELD_TYPE_
        /// constants above.
        /// </summary>
        private static readonly List<string> _availableTypes = new List<string>()
        {
            "Text",//1 line of Text
            "Note", //Multiple lines of text
            "Boolean",//Yes/No
            "DateTime",//Date &Time
            "Number"//Number
        };

        /// <summary>
        /// Exposes the same dictionary instance under a public name. Only the reference is
        /// readonly, so entries changed through it also change what the filters in this class see.
        /// </summary>
        public static readonly Dictionary<string, string> CloudMigratorFields = _cloudMigratorFields; 

        public static PersonPropertiesCsom BuildPersonProperties(PersonProperties personProperties)
        {
            // Copies four properties; no null check is made, so a null argument throws when
            // AccountName is read.
            return new PersonPropertiesCsom
            {
                AccountName = personProperties.AccountName,
                UserProfileProperties = personProperties.UserProfileProperties,
                DisplayName = personProperties.DisplayName,
                PersonalUrl = personProperties.PersonalUrl
            };
        }

        /// <summary>
        /// One row of the site's user information list: its id and every field value loaded.
        /// </summary>
        public static UserCsom BuildUserCsom(ListItem userItem)
        {
            ThrowIf.Argument.IsNull(userItem, nameof(userItem));
            return new UserCsom { Id = userItem.Id, FieldValues = userItem.FieldValues };
        }

        /// <summary>
        /// One SharePoint group of the site: its id, login name and principal kind.
        /// </summary>
        public static GroupCsom BuildInternalGroup(Group group)
        {
            ThrowIf.Argument.IsNull(group, nameof(group));
            return new GroupCsom { Id = group.Id, LoginName = group.LoginName, PrincipalType = CSOMEnumMapper.Map(group.PrincipalType) };
        }

        public static InternalSharePointList BuildInternalSharePointList(global::Microsoft.SharePoint.Client.List list, bool getAllFields, bool getSchemaXml, Guid siteId, Guid webId)
        {
            ThrowIf.Argument.IsNull(list, nameof(list));
            // A null anywhere in the RootFolder, Properties or FieldValues chain ends the mapping
            // with a general Exception that names the list title.
            if (list?.RootFolder?.Properties?.FieldValues == null)
            {
                throw new Exception($"Mapping {list?.Title}: Unable to get RootFolder Properties FieldValues for list with title: {list.Title}");
            }
            string rootFolderUniqueId = string.Empty;
            // The listname property is optional. When it is absent, RootFolderUniqueId stays
            // empty. When it is present, quotes and braces are stripped and the text is
            // lowercased, e.g. "{AB-12}" becomes "ab-12". A null or fully stripped value throws.
            if (list.RootFolder.Properties.FieldValues.ContainsKey("vti_x005f_listname"))
            {
                rootFolderUniqueId = list.RootFolder.Properties.FieldValues["vti_x005f_listname"]?.ToString().Replace("\"", string.Empty).Trim('{', '}').ToLower();
                if (string.IsNullOrEmpty(rootFolderUniqueId))
                {
                    throw new Exception($"Mapping {list?.Title}: Unable to get the RootFolderUniqueId for list with title: {list.Title} as we received: {rootFolderUniqueId} using the Properties FieldValue.vti_x005f_listname");
                }
            }
            var internalSharePointList = new InternalSharePointList()
            {
                Id = list.Id,
                Title = list.Title,
                Created = list.Created,
                BaseTemplate = list.BaseTemplate,
                EntityTypeName = list.EntityTypeName,
                SourceListId = list.RootFolder.Properties.FieldValues.ContainsKey("UniqueSourceRef") ? list.RootFolder.Properties.FieldValues["UniqueSourceRef"]?.ToString() : null,
                Fields = (getAllFields ? list.Fields.Select(f => f.StaticName).ToList() : list.Fields.Select(f => f.StaticName).Where(_cloudMigratorFields.ContainsKey).ToList()),
                ServerRelativeUrl = list.RootFolder.ServerRelativeUrl,
                ItemCount = list.ItemCount,
                Hidden = list.Hidden,
                Modified = list.LastItemModifiedDate,
                EnableVersioning = list.EnableVersioning,
                SharePointRoleAssignment = OneDriveHelper.RoleAssignments(list.RoleAssignments.ToList()),
                Hash = string.Empty,
                BaseType = list.BaseType.ToString(),
                IsCatalog = list.IsCatalog,
                RootFolderUniqueId = rootFolderUniqueId,
                SchemaXml = getSchemaXml ? list.SchemaXml : string.Empty,
                SiteId = siteId.ToString(),
                WebId = webId.ToString()
            };
            return internalSharePointList;
        }

        public static InternalSharePointListMetadata BuildInternalSharePointListMetadata(InternalSharePointList list, Core.Configuration configuration, string userId)
        {
            var metadata = new InternalSharePointListMetadata(configuration, userId)
            {
                Id = list.Id.ToString(),
                CustomFields = GetCustomFields(list.SchemaXml)
            };
            return metadata;
        }

        public static List<InternalSharePointListField> GetCustomFields(string schemaXml)
        {
            // This check sits outside the try block, so its failure reaches the caller instead of
            // being logged.
            ThrowIf.Argument.IsEmpty(schemaXml, nameof(schemaXml));
            var customFields = new List<InternalSharePointListField>();
            try
            {
                // Any parse or attribute error jumps to the catch below, which returns the fields
                // collected up to that point.
                var fields = XDocument.Parse(schemaXml).Descendants("Field");
                var ignoredFields = Ignored();
                foreach (var field in fields)
                {
                    var sourceField = field.Attribute("SourceID");
                    // Fields with no SourceID attribute are dropped as well as those with this
                    // fixed SourceID.
                    if (sourceField == null || sourceField.Value == "{5cf76f15-5ced-4ddc-b408-7ed8d1ea0d65}") // Ignore default list
                    {
                        continue;
                    }
                    var fieldName = field.Attribute("Name")?.Value;
                    var type = field.Attribute("Type")?.Value;
                    // The order matters only for cost. A field is dropped if its name is missing,
                    // on the Ignored list, of a type outside _availableTypes, or one of the
                    // migrator's own fields; names compare case-sensitively.
                    if (string.IsNullOrEmpty(fieldName) ||
                                ignoredFields.Contains(fieldName) ||
                                !_availableTypes.Contains(type) ||
                                _cloudMigratorFields.ContainsKey(fieldName))
                    {
                        continue;
                    }
                    var id = field.Attribute("ID")?.Value;
                    var displayName = field.Attribute("DisplayName")?.Value;
                    var description = field.Attribute("Description")?.Value;
                    // A missing ShowInVersionHistory becomes "FALSE"; the value ends up in
                    // ShowInViewForms.
                    var showInVersionHistory = field.Attribute("ShowInVersionHistory")?.Value ?? "FALSE";
                    var showInEditForm = field.Attribute("ShowInEditForm")?.Value;
                    var showInNewForm = field.Attribute("ShowInNewForm")?.Value;
                    // bool.TryParse ignores case, so "FALSE" or "false" hides the field from the
                    // edit form and skips it. A missing or unparseable value keeps the field.
                    if (!string.IsNullOrEmpty(showInEditForm) &&
                        bool.TryParse(showInEditForm, out bool result) && !result)
                    {
                        continue;
                    }
                    // A field hidden from the new form is skipped, while an unparseable value keeps
                    // it.
                    if (!string.IsNullOrEmpty(showInNewForm) && bool.TryParse(showInNewForm, out bool result1) && !result1)
                    {
                        continue;
                    }
                    // Type is already known to be one of _availableTypes here, so in practice only
                    // a missing ID or DisplayName drops the field.
                    if (string.IsNullOrEmpty(id) || string.IsNullOrEmpty(displayName) || string.IsNullOrEmpty(type))
                    {
                        continue;
                    }
                    _logger.Trace("Field: {field}", field);
                    customFields.Add(new InternalSharePointListField
                    {
                        Id = id,
                        Name = fieldName,
                        DisplayName = displayName,
                        Type = type,
                        Description = description,
                        ShowInViewForms = showInVersionHistory,
                    });
                }
            }
            catch (Exception ex)
            {
                // Any failure is logged and swallowed, so callers cannot tell a broken schema from
                // one with no custom fields.
                _logger.Error(ex, "Custom Fields XML");
            }
            return customFields;
        }

        /// <summary>
        /// Built-in or system field names never copied as custom fields. A new list is built on
        /// each call, and matching is case-sensitive.
        /// </summary>
        private static List<string> Ignored()
        {
            return
            [
                "BaseName",
                "ComplianceAssetId",
                "ContentType",
                "ContentTypeId",
                "Created",
                "Created_x0020_Date",
                "DocIcon",
                "Edit",
                "File_x0020_Size",
                "File_x0020_Type",
                "Modified",
                "Order",
                "owshiddenversion",
                "Path",
                "Title",
                "UniqueId",
                "Version",
                "WorkflowInstanceID",
                "WorkflowVersion",
                "_CheckinComment",
                "_CommentCount",
                "_CommentFlags",
                "_CommentUsersPoint",
                "_CopySource",
                "_ExtendedDescription",
                "_IsCurrentVersion",
                "_Level",
                "_ModerationComments",
                "_ModerationStatus",
                "_UIVersion",
                "_UIVersionString",
                "CloudMigratorVersion",
                "Group",
                "_CloudMigratorType",
                "FileLeafRef",
                "SelectTitle",
                "InstanceID"
            ];
        }

        /// <summary>
        /// Every property read here, including ListItemAllFields.Id and ServerRelativePath, must
        /// already be loaded on the context. Url is the client context's URL, not the file's.
        /// </summary>
        public static FileCsom BuildFile(global::Microsoft.SharePoint.Client.File file)
        {
            return new FileCsom
            {
                Id = file.ListItemAllFields.Id,
                ServerRelativeUrl = file.ServerRelativeUrl,
                LinkingUrl = file.LinkingUrl,
                DecodedUrl = file.ServerRelativePath.DecodedUrl,
                UniqueId = file.UniqueId,
                Length = file.Length,
                Url = file.Context.Url
            };
        }

        public static List<InternalSharePointList> BuildInternalSharePointLists(List<global::Microsoft.SharePoint.Client.List> lists, bool getAllFields, bool getSchemaXml, Guid siteId, Guid webId)
        {
            // Order follows the input. A failure mapping any one list throws out of ForEach and no
            // partial result is returned.
            var internalSharePointLists = new List<InternalSharePointList>();
            lists.ForEach(l =>
            {
                internalSharePointLists.Add(BuildInternalSharePointList(l, getAllFields, getSchemaXml, siteId, webId));
            });
            return internalSharePointLists;
        }

        /// <summary>
        /// Builds a list-relative path: ("Docs", "/a/b/", "/f.txt") gives "Docs/a/b/f.txt".
        /// listName itself is not trimmed. An empty folder or file name drops that segment.
        /// </summary>
        /// <summary>
        /// The folder path of an archived email or Teams item: its folder names joined by slashes.
        /// </summary>
        public static string GetPath(Core.Configuration configuration, InternalDocument document)
        {
            ThrowIf.Argument.IsNull(document, nameof(document));
            // A null FolderNames gives an empty string; ["Inbox", "Archive"] gives
            // "Inbox/Archive".
            return string.Join("/", document.FolderNames ?? new List<string>());
        }

        public static string EnsureCorrectCsomPath(string listName, string folderPath, string fileName = null)
        {
            ThrowIf.Argument.IsEmpty(listName, nameof(listName));
            // Only forward slashes are trimmed, and only from the ends. ("Shared", "", "x.doc")
            // gives "Shared/x.doc", and ("Shared", "/", null) gives just "Shared".
            folderPath = string.IsNullOrEmpty(folderPath) ? string.Empty : folderPath.Trim('/');
            return listName + (string.IsNullOrEmpty(folderPath) ? string.Empty : $"/{folderPath}") + (string.IsNullOrEmpty(fileName) ? string.Empty : $"/{fileName.Trim('/')}");
        }

        public static string EnsureStartEndSlashRemoved(string folderPath, string fileName)
        {
            // The result always starts with a slash and never ends with one. ("a/b/", "f") gives
            // "/a/b/f", and two empty inputs give "".
            return (string.IsNullOrEmpty(folderPath) ? string.Empty : $"/{folderPath.Trim('/')}") + (string.IsNullOrEmpty(fileName) ? string.Empty : $"/{fileName.Trim('/')}");
        }

        public static string EncodePath(string itemUrl)
        {
            // Empty segments are dropped and each remaining one is escaped on its own, so "/Shared
            // Docs//a#b" becomes "/Shared%20Docs/a%23b". Empty input gives "", and a null one
            // throws.
            var parts = itemUrl.Split(['/'], StringSplitOptions.RemoveEmptyEntries);
            var encodedPath = new StringBuilder();
            foreach (var part in parts)
            {
                encodedPath.Append($"/{Uri.EscapeDataString(part)}");
            }
            return encodedPath.ToString();
        }

        public static bool IsOfficeFile(string fileName)
        {
            string[] officeFileTypes =
            [
                ".doc",
                ".docx",
                ".docm",
                ".dot",
                ".dotx",
                ".dotm",
                ".ppt",
                ".pptx",
                ".pptm",
                ".pot",
                ".potx",
                ".potm",
                ".xls",
                ".xlsx",
                ".xlsm",
                ".xlt",
                ".xltx",
                ".xltm",
                ".xlsb",
                ".odt",
                ".odp",
                ".ods"
            ];
            // GetExtension returns only the last extension with its dot, so "Plan.DOCX" matches as
            // ".docx", while a name without an extension yields "" and returns false. A null name
            // makes GetExtension return null, so ToLower throws.
            var ext = System.IO.Path.GetExtension(fileName).ToLower();
            return officeFileTypes.Contains(ext);
        }
    }
}
