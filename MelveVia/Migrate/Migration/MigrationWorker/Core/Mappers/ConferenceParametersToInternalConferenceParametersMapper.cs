/*
 * Converts Google Calendar conference parameters into the internal type. Its only field is the
 * add-on parameters, which are handed to an injected mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class ConferenceParametersToInternalConferenceParametersMapper : IMappingService<ConferenceParameters, InternalConferenceParameters>
    {
        private readonly IMappingService<ConferenceParametersAddOnParameters, InternalConferenceParametersAddOnParameters> _addOnParametersMapper;

        public ConferenceParametersToInternalConferenceParametersMapper(IMappingService<ConferenceParametersAddOnParameters, InternalConferenceParametersAddOnParameters> addOnParametersMapper)
        {
            // The add-on mapper must be supplied; a null one fails here at construction rather
            // than at the first Map call.
            _addOnParametersMapper = addOnParametersMapper ?? throw new System.ArgumentNullException(nameof(addOnParametersMapper));
        }

        /// <summary>
        /// A null AddOnParameters stays null and skips the inner mapper. A null source throws when
        /// AddOnParameters is read.
        /// </summary>
        public InternalConferenceParameters Map(ConferenceParameters source)
        {
            return new InternalConferenceParameters
            {
                AddOnParameters = source.AddOnParameters != null ? _addOnParametersMapper.Map(source.AddOnParameters) : null
            };
        }
    }
}
