/*
 * Stores one channel tab record: its display name, app id, channel name and tab configuration. It
 * is keyed by the overridden Id, which carries the PrimaryKey attribute.
 */
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    public class InternalTeamChannelTab : InternalBase
    {
        /// <summary>
        /// Passes null as the base's third argument, so no data access object is supplied here.
        /// </summary>
        public InternalTeamChannelTab(Configuration configuration, string userId) : base(configuration, userId, null)
        {

        }

        public InternalTeamChannelTab()
        {
        }

        /// <summary>
        /// Primary key of the stored tab.
        /// </summary>
        [PrimaryKey(true)]
        public override string Id { get; set; }

        public string DisplayName { get; set; }

        public TabConfiguration TabConfiguration { get; set; }

        public string TeamsAppId { get; set; }

        public string ChannelName { get; set; }
    }


}
