/*
 * Holds a sharing call's outcome as two strings; the status code is kept as text, not as a number.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class SharingResultCsom
    {
        #region properties

        public string ErrorMessage { get; set; }
        public string StatusCode { get; set; }

        #endregion
    }
}
