/*
 * Converts an InternalConferenceSolution into a Google Calendar ConferenceSolution, copying Name
 * and IconUri directly.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalConferenceSolutionToConferenceSolutionMapper : IMappingService<InternalConferenceSolution, ConferenceSolution>
    {
        public ConferenceSolution Map(InternalConferenceSolution source)
        {
            return new ConferenceSolution
            {
                Key = source.Key != null
                    ? new ConferenceSolutionKey
                    {
                        Type = source.Key.Type
                    }
                    : null,
                Name = source.Name,
                IconUri = source.IconUri
            };
        }
    }
}
