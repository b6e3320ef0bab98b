using System;
using MelveVia.Migrate.Common;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.InternalObjects
{
    /// <summary>
    /// Represents a mapping between a source space and a destination space
    /// </summary>
    public class InternalSpaceToSpaceMapping : InternalBase
    {
        /// <summary>
        /// The parameterless constructor leaves configuration and database access unset.
        /// </summary>
        public InternalSpaceToSpaceMapping() { }
        public InternalSpaceToSpaceMapping(Configuration configuration, string userId, IDbAccess dbAccess = null) : base(configuration, userId, dbAccess)
        {
        }

        /// <summary>
        /// Source Space Id
        /// </summary>
        public string SourceId { get; set; } = string.Empty;

        /// <summary>
        /// Destination Space Id
        /// </summary>
        public string DestinationId { get; set; } = string.Empty;

        /// <summary>
        /// Whether members from source are added to the target space.for the
        /// mapping
        /// </summary>
        public bool IsFinalized { get; set; }

        /// <summary>
        /// Source Space Members 
        /// field with serialized member ids and role
        /// </summary>
        [LongText(true)]
        public string Members { get; set; } = string.Empty;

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

        public string Type { get; set; } = string.Empty;

        /// <summary>
        /// JSON of all properties, including the serialized Members string.
        /// </summary>
        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
