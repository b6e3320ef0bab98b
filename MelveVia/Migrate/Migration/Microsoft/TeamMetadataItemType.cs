/*
 * Categories of team content items: tabs, plans, buckets, tasks, messages and teams.
 */
namespace MelveVia.Migrate.Migration.Microsoft;

public enum TeamMetadataItemType
{
    Tab,
    Plan,
    Bucket,
    Task,
    Message,
    Team
}
