/*
 * Wraps the Parameters value of an InternalConferenceParametersAddOnParameters, unchanged, in a
 * new Google Calendar ConferenceParametersAddOnParameters; it is the last step of the
 * conference-parameters mapping.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalConferenceParametersAddOnParametersToConferenceParametersAddOnParametersMapper : IMappingService<InternalConferenceParametersAddOnParameters, ConferenceParametersAddOnParameters>
    {
        public ConferenceParametersAddOnParameters Map(InternalConferenceParametersAddOnParameters source)
        {
            return new ConferenceParametersAddOnParameters
            {
                Parameters = source.Parameters
            };
        }
    }
}
