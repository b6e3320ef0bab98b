/*
 * Holds a version number and label as strings; the two-argument constructor turns null into empty,
 * but the setters store whatever they are given, null included.
 */
namespace MelveVia.Migrate.Migration.Core
{
    public class FileVersion
    {
        private string _version = string.Empty;
        private string _versionLabel = string.Empty;

        public FileVersion() { }

        public FileVersion(string version, string versionLabel)
        {
            Version = version ?? string.Empty;
            VersionLabel = versionLabel ?? string.Empty;
        }

        public string Version
        {
            get { return _version; }
            set { _version = value; }
        }
        public string VersionLabel
        {
            get { return _versionLabel; }
            set { _versionLabel = value; }
        }
    }
}
