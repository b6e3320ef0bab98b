/*
 * Copies each of the ten fields of an InternalEntryPoint one-to-one into a new Google Calendar
 * EntryPoint. It matches the entry-point mapper type that
 * InternalConferenceDataToConferenceDataMapper takes.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class InternalEntryPointToEntryPointMapper : IMappingService<InternalEntryPoint, EntryPoint>
    {
        public EntryPoint Map(InternalEntryPoint source)
        {
            // Nothing is converted or validated, and a null source throws NullReferenceException.
            return new EntryPoint
            {
                AccessCode = source.AccessCode,
                EntryPointFeatures = source.EntryPointFeatures,
                EntryPointType = source.EntryPointType,
                Label = source.Label,
                MeetingCode = source.MeetingCode,
                Passcode = source.Passcode,
                Password = source.Password,
                Pin = source.Pin,
                RegionCode = source.RegionCode,
                Uri = source.Uri
            };
        }
    }
}
