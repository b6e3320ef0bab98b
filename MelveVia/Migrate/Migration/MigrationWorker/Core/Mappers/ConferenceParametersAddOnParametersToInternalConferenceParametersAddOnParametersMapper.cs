/*
 * Wraps Google Calendar add-on parameters in the internal add-on parameters type.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class ConferenceParametersAddOnParametersToInternalConferenceParametersAddOnParametersMapper : IMappingService<ConferenceParametersAddOnParameters, InternalConferenceParametersAddOnParameters>
    {
        public ConferenceParametersAddOnParametersToInternalConferenceParametersAddOnParametersMapper()
        {
        }

        /// <summary>
        /// Parameters is assigned directly, so the internal object refers to the same instance as
        /// the source. A null source throws when Parameters is read.
        /// </summary>
        public InternalConferenceParametersAddOnParameters Map(ConferenceParametersAddOnParameters source)
        {
            return new InternalConferenceParametersAddOnParameters
            {
                Parameters = source.Parameters
            };
        }
    }
}
