/*
 * Builds a Google Calendar ConferenceData from an InternalConferenceData. ConferenceId, Notes and
 * Signature are copied directly, while the nested solution, each entry point and the parameters
 * are handed to three injected mappers. Each nested part is mapped only when present: a null
 * nested value stays null in the result and never reaches its child mapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;
using System;
using System.Linq;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalConferenceDataToConferenceDataMapper : IMappingService<InternalConferenceData, ConferenceData>
    {
        private readonly IMappingService<InternalConferenceSolution, ConferenceSolution> _conferenceSolutionMapper;
        private readonly IMappingService<InternalEntryPoint, EntryPoint> _entryPointMapper;
        private readonly IMappingService<InternalConferenceParameters, ConferenceParameters> _conferenceParametersMapper;

        public InternalConferenceDataToConferenceDataMapper(
            IMappingService<InternalConferenceSolution, ConferenceSolution> conferenceSolutionMapper,
            IMappingService<InternalEntryPoint, EntryPoint> entryPointMapper,
            IMappingService<InternalConferenceParameters, ConferenceParameters> conferenceParametersMapper)
        {
            // Each dependency is checked once here, so Map can call the three child mappers
            // without null checks on the mappers themselves.
            _conferenceSolutionMapper = conferenceSolutionMapper ?? throw new ArgumentNullException("conferenceSolutionMapper");
            _entryPointMapper = entryPointMapper ?? throw new ArgumentNullException("entryPointMapper");
            _conferenceParametersMapper = conferenceParametersMapper ?? throw new ArgumentNullException("conferenceParametersMapper");
        }

        public ConferenceData Map(InternalConferenceData source)
        {
            return new ConferenceData
            {
                ConferenceId = source.ConferenceId,
                ConferenceSolution = source.ConferenceSolution != null
                    ? _conferenceSolutionMapper.Map(source.ConferenceSolution)
                    : null,
                EntryPoints = source.EntryPoints != null
                    ? source.EntryPoints.Select(x => _entryPointMapper.Map(x)).ToList()
                    : null,
                Notes = source.Notes,
                Signature = source.Signature,
                Parameters = source.Parameters != null
                    ? _conferenceParametersMapper.Map(source.Parameters)
                    : null
            };
        }
    }
}
