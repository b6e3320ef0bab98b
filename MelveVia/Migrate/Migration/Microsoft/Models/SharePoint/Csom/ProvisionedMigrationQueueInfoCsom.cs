/*
 * Wraps a single job queue URI string, which stays null until assigned.
 */
namespace MelveVia.Migrate.Migration.Microsoft.Models.SharePoint.Csom
{
    public class ProvisionedMigrationQueueInfoCsom
    {
        #region properties
        public string JobQueueUri { get; set; }
        #endregion
    }
}
