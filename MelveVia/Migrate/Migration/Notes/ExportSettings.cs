namespace MelveVia.Migrate.Migration.Notes
{
    /// <summary>
    /// One Notes database to export: its path ("server!!file" or a file path) and whether it is
    /// the user's mail database rather than an archive.
    /// </summary>
    public class ExportSettings
    {
        private string _label;
        private bool _isMailDatabase;

        public string GetLabel()
        {
            return _label;
        }

        public void SetLabel(string label)
        {
            _label = label;
        }

        public void SetIsMailDatabase(bool isMailDatabase)
        {
            _isMailDatabase = isMailDatabase;
        }
    }
}
