/*
 * Copies the Type string of a Google Calendar conference solution key into the internal key type;
 * no other member is mapped.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class ConferenceSolutionKeyToInternalConferenceSolutionKeyMapper : IMappingService<ConferenceSolutionKey, InternalConferenceSolutionKey>
    {
        public ConferenceSolutionKeyToInternalConferenceSolutionKeyMapper()
        {
        }

        /// <summary>
        /// A null source throws when Type is read.
        /// </summary>
        public InternalConferenceSolutionKey Map(ConferenceSolutionKey source)
        {
            return new InternalConferenceSolutionKey
            {
                Type = source.Type
            };
        }
    }
}
