using System;
using System.Xml.Serialization;

namespace MelveVia.Migrate.Migration.SharePoint.DeploymentRequirements
{
    /// <summary>
    /// The package's requirements file (SharePoint's public content-migration schema); the builder
    /// writes it empty.
    /// </summary>
    [Serializable]
    [XmlType(Namespace = "urn:deployment-requirements-schema")]
    [XmlRoot("Requirements", Namespace = "urn:deployment-requirements-schema", IsNullable = false)]
    public class SPImportRequirements
    {
    }
}
