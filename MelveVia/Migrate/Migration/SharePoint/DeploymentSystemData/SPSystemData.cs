/*
 * Describes the SystemData file for XmlSerializer: a SchemaVersion element of version attributes,
 * then three wrapper lists. The root and each nested type carry the system-data namespace, so the
 * whole file is read and written in it.
 */
using System;
using System.Xml.Serialization;

// The package's system data file (SharePoint's public content-migration schema), with only the
// members the package builder writes.
namespace MelveVia.Migrate.Migration.SharePoint.DeploymentSystemData
{
    [Serializable]
    [XmlType(Namespace = "urn:deployment-systemdata-schema")]
    [XmlRoot("SystemData", Namespace = "urn:deployment-systemdata-schema", IsNullable = false)]
    public class SPSystemData
    {
        /// <summary>
        /// A null SchemaVersion leaves the element out; its strings are attributes, left out when
        /// null.
        /// </summary>
        public SPSchemaVersion SchemaVersion { get; set; }

        [XmlArrayItem("ManifestFile")]
        public SPManifestFile[] ManifestFiles { get; set; }

        /// <summary>
        /// SPSystemObject and SPRootWebOnlyList have no members, so each entry is written as an
        /// empty SystemObject or RootWebOnlyList element; a null array leaves out its wrapper.
        /// </summary>
        [XmlArrayItem("SystemObject")]
        public SPSystemObject[] SystemObjects { get; set; }

        [XmlArrayItem("RootWebOnlyList")]
        public SPRootWebOnlyList[] RootWebOnlyLists { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-systemdata-schema")]
    public class SPSchemaVersion
    {
        [XmlAttribute]
        public string Version { get; set; }

        [XmlAttribute]
        public string Build { get; set; }

        [XmlAttribute]
        public string DatabaseVersion { get; set; }

        [XmlAttribute]
        public string SiteVersion { get; set; }

        [XmlAttribute]
        public int ObjectsProcessed { get; set; }

        /// <summary>
        /// ObjectsProcessed is written only when this is true.
        /// </summary>
        [XmlIgnore]
        public bool ObjectsProcessedSpecified { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-systemdata-schema")]
    public class SPManifestFile
    {
        [XmlAttribute]
        public string Name { get; set; }
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-systemdata-schema")]
    public class SPSystemObject
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-systemdata-schema")]
    public class SPRootWebOnlyList
    {
    }
}
