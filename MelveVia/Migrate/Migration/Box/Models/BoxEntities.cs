using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Box.Models
{
    /// <summary>
    /// Base class of all collection objects.
    /// </summary>
    public abstract class BoxCollection
    {
        /// <summary>
        /// These field names are shared by BoxCollection&lt;T&gt; and BoxPaging, so both map the
        /// same JSON keys.
        /// </summary>
        public const string FieldTotalCount = "total_count";
        public const string FieldEntries = "entries";
        public const string FieldOffset = "offset";
        public const string FieldLimit = "limit";
    }

    /// <summary>
    /// A paged list of objects modelled as a BoxCollection.
    /// </summary>
    /// <typeparam name="T">Type of objects modelled in the collection.</typeparam>
    public class BoxCollection<T> : BoxCollection
        where T : class, new()
    {
        /// <summary>
        /// Gets and sets the total count.
        /// </summary>
        [JsonProperty(BoxCollection.FieldTotalCount)]
        public int TotalCount { get; set; }

        /// <summary>
        /// Gets and sets the entries.
        /// </summary>
        [JsonProperty(BoxCollection.FieldEntries)]
        public List<T> Entries { get; set; }

        /// <summary>
        /// Gets and sets the offset.
        /// </summary>
        [JsonProperty(BoxCollection.FieldOffset)]
        public int Offset { get; set; }

        /// <summary>
        /// Gets and sets the limit.
        /// </summary>
        [JsonProperty(BoxCollection.FieldLimit)]
        public int Limit { get; set; }
    }

    /// <summary>
    /// Client error from conflict.
    /// </summary>
    public class BoxConflictErrorContextInfo
    {
        /// <summary>
        /// Any conflicting items.
        /// </summary>
        [JsonProperty("conflicts")]
        public IList<BoxError> Conflicts { get; set; }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>The error info.</returns>
        public override string ToString()
        {
            // Each conflict's text is joined with ", ". For example, two conflicts rendering "a"
            // and "b" give "a, b".
            return string.Join(", ", Conflicts.Select(item => item.ToString()));
        }
    }

    /// <summary>
    /// An email contained in a Box model.
    /// </summary>
    public class BoxEmail
    {
        /// <summary>
        /// The field identifier of the property that the Access model maps to in Json.
        /// </summary>
        public const string FieldAccess = "access";

        /// <summary>
        /// The field identifier of the property that the Email model maps to in Json.
        /// </summary>
        public const string FieldEmail = "email";

        /// <summary>
        /// The access level of the email.
        /// </summary>
        [JsonProperty(FieldAccess)]
        public string Acesss { get; private set; }

        /// <summary>
        /// Id of the email.
        /// </summary>
        [JsonProperty(FieldEmail)]
        public string Address { get; private set; }
    }

    /// <summary>
    /// The Entity class holds common properties for all box entities.
    /// </summary>
    public class BoxEntity
    {
        /// <summary>
        /// Gets and sets the id.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Gets and sets the type.
        /// </summary>
        [JsonProperty("type")]
        public string Type { get; set; }
    }

    /// <summary>
    /// Client error contextual info version.
    /// </summary>
    public class BoxErrorContextInfo
    {
        /// <summary>
        /// Gets and sets the errors.
        /// </summary>
        [JsonProperty("errors")]
        public IList<BoxError> Errors { get; set; }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>The error info.</returns>
        public override string ToString()
        {
            // Errors are joined the same way as conflicts. A single error renders without any
            // separator.
            return string.Join(", ", Errors.Select(item => item.ToString()));
        }
    }

    /// <summary>
    /// A file contained in a box account.
    /// </summary>
    public class BoxFile : BoxItem
    {
        //
        // JSON property names
        //
        public const string FieldCommentCount = "comment_count";
        /// <summary>
        /// HasCollaborations is nullable, so null means the field was absent from the JSON, not
        /// false.
        /// </summary>
        public const string FieldHasCollaborations = "has_collaborations";

        /// <summary>
        /// Initializes a new instance of the BoxFile class.
        /// </summary>
        public BoxFile()
        {
        }

        /// <summary>
        /// Gets whether this file has any collaborations.
        /// </summary>
        [JsonProperty(FieldHasCollaborations)]
        public bool? HasCollaborations { get; private set; }
    }

    /// <summary>
    /// Permission summary for a Box folder including collaborators from folder and all parent levels
    /// </summary>
    [Serializable]
    public class BoxFolderPermissionSummary
    {
        /// <summary>
        /// Both collections start empty, so a newly built summary never holds null lists. The role
        /// map uses the same case-insensitive comparison as the email set.
        /// </summary>
        public BoxFolderPermissionSummary()
        {
            CollaboratorEmails = new List<string>();
            CollaboratorRoles = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The folder ID this summary is for
        /// </summary>
        public string FolderId { get; set; }

        /// <summary>
        /// List of collaborator emails that have access to this folder
        /// </summary>
        public List<string> CollaboratorEmails { get; set; }

        /// <summary>
        /// Per-email highest role rank the principal has on this folder:
        ///   3 = co-owner
        ///   2 = editor
        ///   1 = viewing or uploading roles
        ///   0 = unknown role
        /// Email-dedupe across multiple collaborations on the same folder takes the highest-tier rank.
        /// </summary>
        public Dictionary<string, int> CollaboratorRoles { get; set; }

        /// <summary>
        /// Whether any item in this folder was exported with inherited permissions disabled
        /// </summary>
        public bool ExportedWithInheritedPermissionsDisabled { get; set; }
    }

    /// <summary>
    /// A paging object.
    /// </summary>
    public class BoxPaging
    {
        /// <summary>
        /// Gets and sets the limit.
        /// </summary>
        [JsonProperty(BoxCollection.FieldLimit)]
        public int Limit { get; set; }

        /// <summary>
        /// Gets and sets the offset.
        /// </summary>
        [JsonProperty(BoxCollection.FieldOffset)]
        public int Offset { get; set; }
    }

    /// <summary>
    /// These strings are the same role names that BoxRoleRank ranks. For example, PreviewerUploader
    /// gives "previewer uploader", which ranks 1.
    /// </summary>
    public static class BoxRequestEnums
    {
        /// <summary>
        /// Get the collaboration role value as a string.
        /// </summary>
        /// <param name="value">The collaboration role to stringify.</param>
        /// <returns>The collaboration role, as a string.</returns>
        public static string ToString(BoxCollaborationRole value)
        {
            switch (value)
            {
                case BoxCollaborationRole.Editor:
                    return "editor";
                case BoxCollaborationRole.Viewer:
                    return "viewer";
                case BoxCollaborationRole.Previewer:
                    return "previewer";
                case BoxCollaborationRole.Uploader:
                    return "uploader";
                case BoxCollaborationRole.PreviewerUploader:
                    // The two-word roles use a single space, matching the strings compared in
                    // BoxRoleRank.
                    return "previewer uploader";
                case BoxCollaborationRole.ViewerUploader:
                    return "viewer uploader";
                case BoxCollaborationRole.CoOwner:
                    return "co-owner";
                default:
                    // Any enum value not listed here yields null rather than a role string.
                    return null;
            }
        }
    }
}
