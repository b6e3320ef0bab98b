/*
 * Converts a Google Calendar ConferenceData into the internal conference data. The solution, each
 * entry point and the parameters go to injected mappers, while the id, notes and signature are
 * copied directly.
 */
using System.Linq;
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class ConferenceDataToInternalConferenceDataMapper : IMappingService<ConferenceData, InternalConferenceData>
    {
        private readonly IMappingService<ConferenceSolution, InternalConferenceSolution> _conferenceSolutionMapper;
        private readonly IMappingService<EntryPoint, InternalEntryPoint> _entryPointMapper;
        private readonly IMappingService<ConferenceParameters, InternalConferenceParameters> _conferenceParametersMapper;

        public ConferenceDataToInternalConferenceDataMapper(
            IMappingService<ConferenceSolution, InternalConferenceSolution> conferenceSolutionMapper,
            IMappingService<EntryPoint, InternalEntryPoint> entryPointMapper,
            IMappingService<ConferenceParameters, InternalConferenceParameters> conferenceParametersMapper)
        {
            // All three mappers are required at construction, so Map never has to check them for
            // null.
            _conferenceSolutionMapper = conferenceSolutionMapper ?? throw new System.ArgumentNullException(nameof(conferenceSolutionMapper));
            _entryPointMapper = entryPointMapper ?? throw new System.ArgumentNullException(nameof(entryPointMapper));
            _conferenceParametersMapper = conferenceParametersMapper ?? throw new System.ArgumentNullException(nameof(conferenceParametersMapper));
        }

        /// <summary>
        /// Unlike the mail metadata mapper, this one keeps null sub-objects as null rather than
        /// replacing them with empty values. Entry points are mapped one by one into a new list in
        /// source order, so an empty list yields an empty list. Null elements are passed to the
        /// entry-point mapper as they are.
        /// </summary>
        public InternalConferenceData Map(ConferenceData source)
        {
            return new InternalConferenceData
            {
                ConferenceId = source.ConferenceId,
                ConferenceSolution = source.ConferenceSolution != null ? _conferenceSolutionMapper.Map(source.ConferenceSolution) : null,
                EntryPoints = source.EntryPoints != null ? source.EntryPoints.Select(ep => _entryPointMapper.Map(ep)).ToList() : null,
                Notes = source.Notes,
                Signature = source.Signature,
                Parameters = source.Parameters != null ? _conferenceParametersMapper.Map(source.Parameters) : null
            };
        }
    }
}
