/*
 * Turns an InternalConferenceParameters into a Google Calendar ConferenceParameters by handing its
 * add-on parameters to an injected mapper. It sits between the conference-data mapper and the
 * add-on parameters mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;
using System;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalConferenceParametersToConferenceParametersMapper : IMappingService<InternalConferenceParameters, ConferenceParameters>
    {
        private readonly IMappingService<InternalConferenceParametersAddOnParameters, ConferenceParametersAddOnParameters> _addOnParametersMapper;

        public InternalConferenceParametersToConferenceParametersMapper(IMappingService<InternalConferenceParametersAddOnParameters, ConferenceParametersAddOnParameters> addOnParametersMapper)
        {
            _addOnParametersMapper = addOnParametersMapper ?? throw new ArgumentNullException("addOnParametersMapper");
        }

        public ConferenceParameters Map(InternalConferenceParameters source)
        {
            // A null AddOnParameters stays null instead of being passed on, so the add-on mapper
            // never gets null input from here.
            return new ConferenceParameters
            {
                AddOnParameters = source.AddOnParameters != null
                    ? _addOnParametersMapper.Map(source.AddOnParameters)
                    : null
            };
        }
    }
}
