/*
 * Two string key names, MsGraphUserId and CalendarIdMapping, held as constants.
 */
namespace MelveVia.Migrate.Migration.Core.Coop
{
    public static class CoopConstants
    {
        public const string MS_GRAPH_USER_ID = "MsGraphUserId";
        public const string CALENDAR_ID_MAPPING = "CalendarIdMapping";
    }
}
