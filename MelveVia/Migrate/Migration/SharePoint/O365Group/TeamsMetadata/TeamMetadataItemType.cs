/*
 * Lists six item kinds: tab, plan, bucket, task, message and team.
 */
using System.Threading.Tasks;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.TeamsMetadata
{
    public enum TeamMetadataItemType
    {
        Tab,
        Plan,
        Bucket,
        Task,
        Message,
        Team
    }
}
