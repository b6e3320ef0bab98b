/*
 * Copies each of the ten fields of a Google Calendar EntryPoint one-to-one into a new
 * InternalEntryPoint, the reverse direction of InternalEntryPointToEntryPointMapper.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using Google.Apis.Calendar.v3.Data;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers
{
    public class EntryPointToInternalEntryPointMapper : IMappingService<EntryPoint, InternalEntryPoint>
    {
        public InternalEntryPoint Map(EntryPoint source)
        {
            // No field is converted or validated here, and a null source throws
            // NullReferenceException on the first property read.
            return new InternalEntryPoint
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
