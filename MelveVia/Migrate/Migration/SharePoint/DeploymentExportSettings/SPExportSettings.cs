/*
 * Holds every setting as a plain attribute of one ExportSettings root element in the
 * export-settings namespace, with no nested elements. XmlSerializer turns an object into that file
 * and reads it back.
 */
using System;
using System.Xml.Serialization;

// The export settings of a deployment package (SharePoint's public content-migration schema), with
// only the members the package builder and SPExportObject use.
namespace MelveVia.Migrate.Migration.SharePoint.DeploymentExportSettings
{
    public enum SPIncludeSecurity
    {
        All,
    }

    public enum SPExportObjectType
    {
    }

    public enum SPIncludeDescendants
    {
    }

    [Serializable]
    [XmlType(Namespace = "urn:deployment-exportsettings-schema")]
    [XmlRoot("ExportSettings", Namespace = "urn:deployment-exportsettings-schema", IsNullable = false)]
    public class SPExportSettings
    {
        [XmlAttribute]
        public string SiteUrl { get; set; }

        /// <summary>
        /// All is the enum's only member and its zero value, so a new settings object writes
        /// IncludeSecurity="All".
        /// </summary>
        [XmlAttribute]
        public SPIncludeSecurity IncludeSecurity { get; set; }

        [XmlAttribute]
        public string SourceType { get; set; }

        [XmlAttribute]
        public string DetailedSource { get; set; }

        [XmlAttribute]
        public string ExportFileVersion { get; set; }

        [XmlAttribute]
        public string ExportVersion { get; set; }

        /// <summary>
        /// This bool has no Specified partner, so it is always written, as false unless set.
        /// </summary>
        [XmlAttribute]
        public bool UserGroupActiveDirectory { get; set; }
    }
}
