namespace MelveVia.Migrate.Migration.SharePoint.DeploymentViewFormsList
{
    using System.Xml.Serialization;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:deployment-viewformlist-schema")]
    [System.Xml.Serialization.XmlRootAttribute("ViewFormsList", Namespace="urn:deployment-viewformlist-schema", IsNullable=false)]
    public partial class SPViewFormsList
    {
        
        private SPViewForm[] viewFormField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("ViewForm")]
        public SPViewForm[] ViewForm
        {
            get
            {
                return this.viewFormField;
            }
            set
            {
                this.viewFormField = value;
            }
        }
    }
}
