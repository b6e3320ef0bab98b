/*
 * Carries only a web's title, as a mutable string.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class WebCsom
    {
        #region properties
        public string Title { get; set; }
        #endregion
    }
}
