/*
 * Holds a single job queue URI string, set and read without checks.
 */
namespace MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Csom
{
    public class ProvisionedMigrationQueueInfoCsom
    {
        private string m_jobQueueUri;

        public string JobQueueUri
        {
            get
            {
                return this.m_jobQueueUri;
            }
            set
            {
                this.m_jobQueueUri = value;
            }
        }
    }
}
