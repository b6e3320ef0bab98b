/*
 * Holds the inputs for uploading a configuration: a name, the path to its XML file, and whether to
 * create a new project. The strings start empty rather than null, and the flag starts false.
 */
namespace MelveVia.Web.API.DTO.Request
{
    public class UploadConfigurationRequest
    {
        private string _configurationName = string.Empty;
        private string _configurationXmlFilePath = string.Empty;
        private bool _createNewProject = false;

        public string ConfigurationName
        {
            get => _configurationName;
            set => _configurationName = value;
        }

        public string ConfigurationXmlFilePath
        {
            get => _configurationXmlFilePath;
            set => _configurationXmlFilePath = value;
        }

        public bool CreateNewProject
        {
            get => _createNewProject;
            set => _createNewProject = value;
        }
    }
}
