/*
 * Holds a web's title as a settable string.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint
{
    public class WebCsom
    {
        private string _title;

        public string Title { get => _title; set => _title = value; }
    }
}
