/*
 * Copies only the Type of an InternalConferenceSolutionKey into a new Google Calendar
 * ConferenceSolutionKey; a null source throws NullReferenceException.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalConferenceSolutionKeyToConferenceSolutionKeyMapper : IMappingService<InternalConferenceSolutionKey, ConferenceSolutionKey>
    {
        public ConferenceSolutionKey Map(InternalConferenceSolutionKey source)
        {
            return new ConferenceSolutionKey
            {
                Type = source.Type
            };
        }
    }
}
