/*
 * Converts a Google Calendar conference solution into the internal type, copying its name and icon
 * URI as they are.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class ConferenceSolutionToInternalConferenceSolutionMapper : IMappingService<ConferenceSolution, InternalConferenceSolution>
    {
        public ConferenceSolutionToInternalConferenceSolutionMapper()
        {
        }

        public InternalConferenceSolution Map(ConferenceSolution source)
        {
            // The key is built inline instead of through the key mapper, so changes to that mapper
            // do not reach here. A null key stays null.
            return new InternalConferenceSolution
            {
                Key = source.Key == null ? null : new InternalConferenceSolutionKey { Type = source.Key.Type },
                Name = source.Name,
                IconUri = source.IconUri
            };
        }
    }
}
