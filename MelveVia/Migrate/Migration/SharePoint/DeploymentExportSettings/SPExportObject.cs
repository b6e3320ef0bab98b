namespace MelveVia.Migrate.Migration.SharePoint.DeploymentExportSettings
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute(
        "xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(
        Namespace="urn:deployment-exportsettings-schema")]
    public class SPExportObject
    {
        private string idField;

        private SPExportObjectType typeField;

        private string parentIdField;

        private string urlField;

        private bool excludeChildrenField;

        private SPIncludeDescendants includeDescendantsField;

        private string exportChangeTokenField;

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SPExportObjectType Type
        {
            get
            {
                return this.typeField;
            }
            set
            {
                this.typeField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParentId
        {
            get
            {
                return this.parentIdField;
            }
            set
            {
                this.parentIdField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Url
        {
            get
            {
                return this.urlField;
            }
            set
            {
                this.urlField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool ExcludeChildren
        {
            get
            {
                return this.excludeChildrenField;
            }
            set
            {
                this.excludeChildrenField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public SPIncludeDescendants IncludeDescendants
        {
            get
            {
                return this.includeDescendantsField;
            }
            set
            {
                this.includeDescendantsField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ExportChangeToken
        {
            get
            {
                return this.exportChangeTokenField;
            }
            set
            {
                this.exportChangeTokenField = value;
            }
        }
    }
}
