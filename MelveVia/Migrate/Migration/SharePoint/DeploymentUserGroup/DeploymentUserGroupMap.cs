/*
 * Describes the UserGroupMap file for XmlSerializer: a Users list and a Groups list, with each
 * group holding Member elements that carry an int UserId. All of its types carry the usergroupmap
 * namespace.
 */
using System;
using System.Xml.Serialization;

// The package's user and group map (SharePoint's public content-migration schema), with only the
// members the package builder writes and the export reader reads.
namespace MelveVia.Migrate.Migration.SharePoint.DeploymentUserGroup
{
    [Serializable]
    [XmlType(Namespace = "urn:deployment-usergroupmap-schema")]
    [XmlRoot("UserGroupMap", Namespace = "urn:deployment-usergroupmap-schema", IsNullable = false)]
    public class DeploymentUserGroupMap
    {
        /// <summary>
        /// Users and Groups are wrapper elements holding one User or Group element per entry; a
        /// null array leaves out its wrapper.
        /// </summary>
        [XmlArrayItem("User")]
        public DeploymentUser[] Users { get; set; }

        [XmlArrayItem("Group")]
        public DeploymentGroup[] Groups { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-usergroupmap-schema")]
    public class DeploymentUser
    {
        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Login { get; set; }

        [XmlAttribute]
        public string Email { get; set; }

        /// <summary>
        /// Id, IsDomainGroup and IsSiteAdmin are value types without a Specified partner, so they
        /// are always written.
        /// </summary>
        [XmlAttribute]
        public bool IsDomainGroup { get; set; }

        [XmlAttribute]
        public bool IsSiteAdmin { get; set; }

        /// <summary>
        /// The bytes are written as a base64 attribute and decoded back to bytes on read; null
        /// leaves the attribute out.
        /// </summary>
        [XmlAttribute(DataType = "base64Binary")]
        public byte[] SystemId { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-usergroupmap-schema")]
    public class DeploymentGroup
    {
        /// <summary>
        /// Member elements repeat directly under Group, with no wrapper.
        /// </summary>
        [XmlElement("Member")]
        public DeploymentGroupMember[] Member { get; set; }

        [XmlAttribute]
        public int Id { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Description { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-usergroupmap-schema")]
    public class DeploymentGroupMember
    {
        [XmlAttribute]
        public int UserId { get; set; }
    }
}
