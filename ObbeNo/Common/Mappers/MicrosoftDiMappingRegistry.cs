using System.Diagnostics.CodeAnalysis;
using MelveVia.Migrate.Common.Mappers;
using Microsoft.Extensions.DependencyInjection;

namespace ObbeNo.Common.Mappers;

/// <summary>
/// Finds the typed mappers in the Microsoft dependency injection container: a mapper from
/// TSource to TDestination is the registered IMappingService&lt;TSource, TDestination&gt;.
/// </summary>
public class MicrosoftDiMappingRegistry : IMappingRegistry
{
    private readonly IServiceProvider _serviceProvider;

    public MicrosoftDiMappingRegistry(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
    }

    public bool TryResolve<TSource, TDestination>([NotNullWhen(true)] out IMappingService<TSource, TDestination>? mappingService)
    {
        mappingService = _serviceProvider.GetService<IMappingService<TSource, TDestination>>();
        return mappingService != null;
    }
}
