/*
 * Shared base for the Graph area services. It keeps the configuration resolver and the owning
 * GraphService, whose clients the subclasses call, plus a statistics manager and System.Text.Json
 * options for request and response bodies.
 */
using System.Text.Json;
using System.Text.Json.Serialization;
using Autofac.Core;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OneDriveSharePoint.Interfaces;

namespace MelveVia.Migrate.Migration.SharePoint.O365Group.Service;

public abstract class GraphBaseService
{
    protected readonly IGraphConfigurationResolver ConfigurationResolver;
    protected readonly GraphService GraphService;
    protected IStatisticsManager _statisticsManager;

    /// <summary>
    /// Uses camelCase property names and omits null properties when writing. Enums are written as
    /// camelCase strings, and integer values are still accepted when reading.
    /// </summary>
    protected JsonSerializerOptions _serializerOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
        Converters = { new JsonStringEnumConverter(JsonNamingPolicy.CamelCase, true) }
    };

    protected GraphBaseService(IGraphConfigurationResolver configurationResolver, GraphService graphService)
    {
        ConfigurationResolver = configurationResolver;
        // Construction fails fast with DependencyResolutionException when no statistics manager is
        // registered, so DI must be set up before any area service is created.
        _statisticsManager = DIProvider.Resolve<IStatisticsManager>() ??
                             throw new DependencyResolutionException($"{nameof(IStatisticsManager)} not registered.");
        GraphService = graphService;
    }
}
