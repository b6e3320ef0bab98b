using MelveVia.Migrate.Common;
using Newtonsoft.Json;
using System;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Represents a mapping between a Teams channel and a Google Chat space
    /// </summary>
    public class InternalTeamChannelToSpaceMapping : InternalBase
    {
        public InternalTeamChannelToSpaceMapping() { }
        /// <summary>
        /// This constructor takes no database access argument, so the base default is used.
        /// </summary>
        public InternalTeamChannelToSpaceMapping(Configuration configuration, string userId) : base(configuration, userId)
        {
        }

        /// <summary>
        /// Source Channel Id
        /// </summary>
        public string ChannelId { get; set; } = string.Empty;

        /// <summary>
        /// Destination Space Name
        /// </summary>
        public string SpaceName { get; set; } = string.Empty;

        /// <summary>
        /// Whether members from source are added to the target space.for the
        /// mapping
        /// </summary>
        public bool IsFinalized { get; set; }

        /// <summary>
        /// Source Channel Members 
        /// field with serialized member ids and role
        /// </summary>
        [LongText(true)]
        public string ChannelMembers { get; set; } = string.Empty;

        /// <summary>
        /// Date the space was finalized
        /// </summary>
        public DateTime? FinalizedDate { get; set; }

        /// <summary>
        /// Date the space mapping was created
        /// </summary>
        public DateTime? Created { get; set; }

        /// <summary>
        /// Initial date for the chat messages
        /// </summary>
        public DateTime ChatMessagesFromDate { get; set; }

        /// <summary>
        /// JSON of all properties, including ChannelMembers.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
