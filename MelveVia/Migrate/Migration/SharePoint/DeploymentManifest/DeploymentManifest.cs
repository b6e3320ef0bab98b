/*
 * Maps each manifest SPObject, and the object it wraps, to XML for XmlSerializer. SPGenericObject
 * carries the placement attributes and one child element whose name selects the wrapped type; list
 * items, files and role objects nest their own children. A value-type attribute paired with an
 * ignored ...Specified bool is written only when that bool is true, so a builder must set both.
 * Those without such a bool are always written. Null strings and null arrays are left out of the
 * output.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

// The deployment manifest's objects (SharePoint's public content-migration schema), with only the
// members the package builder and the manifest readers use. The types name no XML namespace: the
// builder writes them inside the SPObjects root, and the readers pass the namespace they read.
namespace MelveVia.Migrate.Migration.SharePoint.DeploymentManifest
{
    /// <summary>
    /// Enum members are written and read by name, so renaming a member changes the XML that is
    /// produced and the values that can be read.
    /// </summary>
    public enum SPObjectType
    {
        SPListItem,
        SPFolder,
        SPFile,
        SPDocumentLibrary,
        DeploymentRoles,
        DeploymentRoleAssignments,
    }

    public enum ListItemDocType
    {
        File,
        Folder,
    }

    public enum SPModerationStatusType
    {
        Approved,
    }

    /// <summary>
    /// One SPObject of the manifest: where the object sits, and the object itself in Item.
    /// </summary>
    [Serializable]
    [XmlRoot("SPObject")]
    public class SPGenericObject
    {
        /// <summary>
        /// The element name picks the type: reading a Folder child fills Item with an SPFolder.
        /// Writing fails for any object that is not one of the six listed types.
        /// </summary>
        [XmlElement("DocumentLibrary", typeof(SPDocumentLibrary))]
        [XmlElement("ListItem", typeof(SPListItem))]
        [XmlElement("Folder", typeof(SPFolder))]
        [XmlElement("File", typeof(SPFile))]
        [XmlElement("Roles", typeof(DeploymentRoles))]
        [XmlElement("RoleAssignments", typeof(DeploymentRoleAssignments))]
        public object Item { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public SPObjectType ObjectType { get; set; }

        /// <summary>
        /// Must be true for ObjectType to be written; on read, XmlSerializer sets it to true when
        /// the attribute is present.
        /// </summary>
        [XmlIgnore]
        public bool ObjectTypeSpecified { get; set; }

        [XmlAttribute]
        public string ParentId { get; set; }

        [XmlAttribute]
        public string ParentWebId { get; set; }

        [XmlAttribute]
        public string ParentWebUrl { get; set; }

        [XmlAttribute]
        public string Url { get; set; }
    }

    /// <summary>
    /// SPDocumentLibrary and the other wrapped types carry no XmlRoot; they appear only as elements
    /// named by the member that holds them.
    /// </summary>
    [Serializable]
    public class SPDocumentLibrary
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string RootFolderId { get; set; }

        [XmlAttribute]
        public string RootFolderUrl { get; set; }

        [XmlAttribute]
        public string ScopeId { get; set; }

        [XmlAttribute]
        public string BaseType { get; set; }

        /// <summary>
        /// EnableVersioning, Created and Modified have no Specified partner, so each is always
        /// written; an unset date goes out as DateTime's minimum value.
        /// </summary>
        [XmlAttribute]
        public bool EnableVersioning { get; set; }

        [XmlAttribute]
        public DateTime Created { get; set; }

        [XmlAttribute]
        public DateTime Modified { get; set; }
    }

    [Serializable]
    public class SPFolder
    {
        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ParentFolderId { get; set; }

        [XmlAttribute]
        public string ParentWebId { get; set; }

        [XmlAttribute]
        public string ParentWebUrl { get; set; }

        [XmlAttribute]
        public string ContainingDocumentLibrary { get; set; }

        [XmlAttribute]
        public int ListItemIntId { get; set; }

        /// <summary>
        /// ListItemIntId, TimeCreated and TimeLastModified appear in the output only when their
        /// Specified flag is true; the same pattern holds on SPFile.
        /// </summary>
        [XmlIgnore]
        public bool ListItemIntIdSpecified { get; set; }

        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public string ModifiedBy { get; set; }

        [XmlAttribute]
        public DateTime TimeCreated { get; set; }

        [XmlIgnore]
        public bool TimeCreatedSpecified { get; set; }

        [XmlAttribute]
        public DateTime TimeLastModified { get; set; }

        [XmlIgnore]
        public bool TimeLastModifiedSpecified { get; set; }
    }

    [Serializable]
    public class SPFile
    {
        /// <summary>
        /// Written as a Properties wrapper with one Property element per entry, each a Name and
        /// Value pair of attributes.
        /// </summary>
        [XmlArrayItem("Property")]
        public DictionaryEntry[] Properties { get; set; }

        /// <summary>
        /// Nests full SPFile objects inside a Versions wrapper, each as a File element, so a
        /// version can carry its own properties and versions.
        /// </summary>
        [XmlArrayItem("File")]
        public SPFile[] Versions { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Url { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string ListId { get; set; }

        [XmlAttribute]
        public string ParentId { get; set; }

        [XmlAttribute]
        public string ParentWebId { get; set; }

        [XmlAttribute]
        public string ParentWebUrl { get; set; }

        [XmlAttribute]
        public int ListItemIntId { get; set; }

        [XmlIgnore]
        public bool ListItemIntIdSpecified { get; set; }

        [XmlAttribute]
        public string FileValue { get; set; }

        [XmlAttribute]
        public string MD5Hash { get; set; }

        [XmlAttribute]
        public string InitializationVector { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string CheckinComment { get; set; }

        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public string ModifiedBy { get; set; }

        [XmlAttribute]
        public DateTime TimeCreated { get; set; }

        [XmlIgnore]
        public bool TimeCreatedSpecified { get; set; }

        [XmlAttribute]
        public DateTime TimeLastModified { get; set; }

        [XmlIgnore]
        public bool TimeLastModifiedSpecified { get; set; }

        /// <summary>
        /// The attributes the schema leaves open, such as Size and ContentLength in exports.
        /// </summary>
        [XmlAnyAttribute]
        public XmlAttribute[] AnyAttr { get; set; }
    }

    /// <summary>
    /// A pair of strings written as attributes; a null Value leaves its attribute out.
    /// </summary>
    [Serializable]
    public class DictionaryEntry
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    public class SPListItem
    {
        /// <summary>
        /// Each entry is written as Fields, SharedWithEvents or Versions according to its type, in
        /// array order; reading collects them in document order.
        /// </summary>
        [XmlElement("Fields", typeof(SPFieldCollection))]
        [XmlElement("SharedWithEvents", typeof(SPSharedWithEventCollection))]
        [XmlElement("Versions", typeof(SPListItemVersionCollection))]
        public object[] Items { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string FileUrl { get; set; }

        [XmlAttribute]
        public string DirName { get; set; }

        [XmlAttribute]
        public string DocId { get; set; }

        /// <summary>
        /// DocType has no Specified partner, so it is always written, as File when unset since File
        /// is the zero value.
        /// </summary>
        [XmlAttribute]
        public ListItemDocType DocType { get; set; }

        [XmlAttribute]
        public string ParentFolderId { get; set; }

        [XmlAttribute]
        public string ParentListId { get; set; }

        [XmlAttribute]
        public string ParentWebId { get; set; }

        [XmlAttribute]
        public string ScopeId { get; set; }

        [XmlAttribute]
        public int IntId { get; set; }

        [XmlIgnore]
        public bool IntIdSpecified { get; set; }

        [XmlAttribute]
        public float Order { get; set; }

        /// <summary>
        /// ModerationStatus is always written and, with Approved as the enum's only member, a new
        /// item holds Approved.
        /// </summary>
        [XmlAttribute]
        public SPModerationStatusType ModerationStatus { get; set; }

        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Author { get; set; }

        [XmlAttribute]
        public string ModifiedBy { get; set; }

        [XmlAttribute]
        public DateTime TimeCreated { get; set; }

        [XmlIgnore]
        public bool TimeCreatedSpecified { get; set; }

        [XmlAttribute]
        public DateTime TimeLastModified { get; set; }

        [XmlIgnore]
        public bool TimeLastModifiedSpecified { get; set; }
    }

    [Serializable]
    public class SPFieldCollection
    {
        /// <summary>
        /// Field elements repeat directly under Fields, with no wrapper of their own.
        /// </summary>
        [XmlElement("Field")]
        public SPField[] Field { get; set; }
    }

    [Serializable]
    public class SPField
    {
        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Value { get; set; }
    }

    [Serializable]
    public class SPListItemVersionCollection
    {
        /// <summary>
        /// Each version is a whole SPListItem, written as repeated ListItem children of Versions,
        /// so a version can in turn carry Fields and further Items.
        /// </summary>
        [XmlElement("ListItem")]
        public SPListItem[] ListItem { get; set; }
    }

    [Serializable]
    public class SPSharedWithEventCollection
    {
        /// <summary>
        /// With no XML attribute, the single event is written as a SharedWithEvent child element; a
        /// null event is left out.
        /// </summary>
        public SPSharedWithEvent SharedWithEvent { get; set; }
    }

    [Serializable]
    public class SPSharedWithEvent
    {
        /// <summary>
        /// SharedWithMembers is a wrapper holding one SharedWithMember element per member; the int
        /// ids and SharedTime are always written.
        /// </summary>
        [XmlArrayItem("SharedWithMember")]
        public SPSharedWithMember[] SharedWithMembers { get; set; }

        [XmlAttribute]
        public int SharedById { get; set; }

        [XmlAttribute]
        public int SharingInitiatorId { get; set; }

        [XmlAttribute]
        public DateTime SharedTime { get; set; }
    }

    [Serializable]
    public class SPSharedWithMember
    {
        [XmlAttribute]
        public int SharedWithId { get; set; }
    }

    [Serializable]
    public class DeploymentRoles
    {
        /// <summary>
        /// Role elements repeat directly under the Roles element of the SPObject.
        /// </summary>
        [XmlElement("Role")]
        public DeploymentRole[] Role { get; set; }
    }

    [Serializable]
    public class DeploymentRole
    {
        [XmlAttribute]
        public string RoleId { get; set; }

        [XmlAttribute]
        public string Title { get; set; }

        [XmlAttribute]
        public string Description { get; set; }

        [XmlAttribute]
        public string PermMask { get; set; }

        /// <summary>
        /// Hidden is always written, as false unless set.
        /// </summary>
        [XmlAttribute]
        public bool Hidden { get; set; }

        [XmlAttribute]
        public string RoleOrder { get; set; }

        [XmlAttribute]
        public string Type { get; set; }
    }

    [Serializable]
    public class DeploymentRoleAssignments
    {
        [XmlElement("RoleAssignment")]
        public DeploymentRoleAssignment[] RoleAssignment { get; set; }
    }

    [Serializable]
    public class DeploymentRoleAssignment
    {
        /// <summary>
        /// Assignment elements repeat directly under RoleAssignment, each pairing a RoleId with a
        /// PrincipalId as attributes.
        /// </summary>
        [XmlElement("Assignment")]
        public DeploymentAssignment[] Assignment { get; set; }

        [XmlAttribute]
        public string ScopeId { get; set; }

        [XmlAttribute]
        public string RoleDefWebId { get; set; }

        [XmlAttribute]
        public string RoleDefWebUrl { get; set; }

        [XmlAttribute]
        public string ObjectId { get; set; }

        [XmlAttribute]
        public string ObjectType { get; set; }

        [XmlAttribute]
        public string ObjectUrl { get; set; }

        [XmlAttribute]
        public string AnonymousPermMask { get; set; }
    }

    [Serializable]
    public class DeploymentAssignment
    {
        [XmlAttribute]
        public string RoleId { get; set; }

        [XmlAttribute]
        public string PrincipalId { get; set; }
    }
}
