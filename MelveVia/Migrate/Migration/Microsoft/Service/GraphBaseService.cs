using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using System;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace MelveVia.Migrate.Migration.Microsoft.Service
{
    /// <summary>
    /// Provides a base class for Microsoft Graph services, encapsulating configuration resolution and graph service
    /// access for derived service implementations.
    /// </summary>
    public abstract class GraphBaseService
    {
        #region Protected fields

        protected readonly IGraphConfigurationResolver ConfigurationResolver;
        protected readonly GraphService GraphService;

        /// <summary>
        /// The statistics manager.
        /// </summary>
        protected IStatisticsManager _statisticsManager;

        /// <summary>
        /// CamelCase names, nulls omitted, and enums written as camelCase strings. The final true
        /// argument still allows integer enum values when reading.
        /// </summary>
        protected JsonSerializerOptions _serializerOptions = new JsonSerializerOptions
        {
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
        };

        #endregion Protected fields

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the GraphBaseService class with the specified configuration resolver and Graph
        /// service client.
        /// </summary>
        /// <param name="configurationResolver">The configuration resolver used to provide application settings and credentials for Graph service access. Cannot be
        /// null.</param>
        /// <param name="graphService">The Graph service client used to perform operations against the Microsoft Graph API. Cannot be null.</param>
        /// <exception cref="InvalidOperationException">Thrown if a required service implementation cannot be resolved from the dependency injection container.</exception>
        protected GraphBaseService(IGraphConfigurationResolver configurationResolver, GraphService graphService)
        {
            // Neither argument is null-checked, despite the documented contract.
            this.ConfigurationResolver = configurationResolver;
            this.GraphService = graphService;
            // Resolved from the global container at construction time, so the container must be
            // configured before any derived service is created.
            _statisticsManager = DIProvider.Resolve<IStatisticsManager>() ?? throw new InvalidOperationException("No implementation for IStatisticsManager found.");
        }

        #endregion Constructors
    }
}
