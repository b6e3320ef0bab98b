/*
 * Registers the worker's object mappers, each as a singleton IMappingService<TSource,
 * TDestination> keyed by its source and destination types, plus a mapping registry and a
 * non-generic mapping service. Most pairs convert Google Calendar conference types to their
 * Internal counterparts and back. Google's model nests these types: ConferenceData holds a
 * ConferenceSolution, entry points and ConferenceParameters; a ConferenceSolution holds a key; and
 * ConferenceParameters holds add-on parameters. DIRegistration.Build calls this method before
 * adding its own services.
 */
using MelveVia.Migrate.Common.Mappers;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.MigrationWorker.Core.Mappers;
using Google.Apis.Calendar.v3.Data;
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Common.Mappers;

namespace MelveVia.Migrate.Migration.MigrationWorker.Core.Utils
{
    public static class RegisterMappersExtension
    {
        /// <summary>
        /// Extends the collection in place and returns that same instance, so calls can be chained.
        /// </summary>
        public static IServiceCollection RegisterMigrationWorkerMapping(this IServiceCollection services)
        {
            // Both entries are singletons, so one registry and one resolver are shared by every
            // consumer for the provider's lifetime.
            services.AddSingleton<IMappingRegistry, MicrosoftDiMappingRegistry>();

            services.AddSingleton<IMappingService, MappingResolver>();

            //UserStatistics - MappedUserStatistics mapper
            services.AddSingleton<IMappingService<UserStatistics, MappedUserStatistics>,
                UserStatisticsToMappedUserStatisticsMapper>();

            //ConferenceParametersAddOnParameters - InternalConferenceParametersAddOnParameters mapper
            services.AddSingleton<IMappingService<ConferenceParametersAddOnParameters, InternalConferenceParametersAddOnParameters>,
                ConferenceParametersAddOnParametersToInternalConferenceParametersAddOnParametersMapper>();

            // The reverse direction needs its own entry because each source and destination pair
            // is a separate closed generic type; resolving one direction never finds the other.
            services.AddSingleton<IMappingService<InternalConferenceParametersAddOnParameters, ConferenceParametersAddOnParameters>,
                InternalConferenceParametersAddOnParametersToConferenceParametersAddOnParametersMapper>();

            //InternalMailMessage - CloudStorageMailMetadata mapper
            services.AddSingleton<IMappingService<InternalMailMessage, CloudStorageMailMetadata>,
                InternalMailMessageToCloudStorageMailMetadataMapper>();

            //CloudStorageMailMetadata - InternalMailMessage mapper
            services.AddSingleton<IMappingService<CloudStorageMailMetadata, InternalMailMessage>,
                CloudStorageMailMetadataToInternalMailMessageMapper>();

            //EntryPoint - InternalEntryPoint mapper
            services.AddSingleton<IMappingService<EntryPoint, InternalEntryPoint>,
                EntryPointToInternalEntryPointMapper>();

            services.AddSingleton<IMappingService<InternalEntryPoint, EntryPoint>,
                InternalEntryPointToEntryPointMapper>();

            //ConferenceSolutionKey - InternalConferenceSolutionKey mapper
            services.AddSingleton<IMappingService<ConferenceSolutionKey, InternalConferenceSolutionKey>,
                ConferenceSolutionKeyToInternalConferenceSolutionKeyMapper>();

            // Back-conversion of the solution key, matching the forward mapper above; both are
            // needed for a round trip of a nested ConferenceSolution.
            services.AddSingleton<IMappingService<InternalConferenceSolutionKey, ConferenceSolutionKey>,
                InternalConferenceSolutionKeyToConferenceSolutionKeyMapper>();

            //ConferenceSolution - InternalConferenceSolution mapper
            services.AddSingleton<IMappingService<ConferenceSolution, InternalConferenceSolution>,
                ConferenceSolutionToInternalConferenceSolutionMapper>();

            services.AddSingleton<IMappingService<InternalConferenceSolution, ConferenceSolution>,
                InternalConferenceSolutionToConferenceSolutionMapper>();

            //ConferenceParameters - InternalConferenceParameters mapper
            services.AddSingleton<IMappingService<ConferenceParameters, InternalConferenceParameters>,
                ConferenceParametersToInternalConferenceParametersMapper>();

            services.AddSingleton<IMappingService<InternalConferenceParameters, ConferenceParameters>,
                InternalConferenceParametersToConferenceParametersMapper>();

            //ConferenceData - InternalConferenceData mapper
            services.AddSingleton<IMappingService<ConferenceData, InternalConferenceData>,
                ConferenceDataToInternalConferenceDataMapper>();

            // ConferenceData sits at the top of the nested conference types, so this pair covers a
            // whole conference record going back to Google's form.
            services.AddSingleton<IMappingService<InternalConferenceData, ConferenceData>,
                InternalConferenceDataToConferenceDataMapper>();

            // Returns the collection it was given, now holding all the mapper registrations.
            return services;
        }
    }
}
