/*
 * Holds one process-wide service provider built from a service collection, and keeps the
 * collection itself for looking up registrations by type. Init must run first; until then Resolve
 * returns the default value and ResolveType throws UnknownDiTypeException.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using NLog;
using MelveVia.Migrate.Common.Exceptions;

namespace MelveVia.Migrate.Common.DI;

public static class DIProvider
{
    private static IServiceProvider _serviceProvider;
    private static IServiceCollection _serviceCollection;      
    private static readonly Logger logger = NLog.LogManager.GetLogger("DIProvider");
    private static readonly ConcurrentDictionary<Type, Type> serviceLookup = new ConcurrentDictionary<Type, Type>();
    /// <summary>
    /// Stores the collection before building the provider from it; a null collection throws before
    /// either field changes.
    /// </summary>
    public static void Init(IServiceCollection serviceCollection)
    {
        SetServiceCollection(serviceCollection ?? throw new ArgumentNullException(nameof(serviceCollection)));
        SetProvider(serviceCollection.BuildServiceProvider());
    }
    private static IServiceProvider GetProvider() => _serviceProvider;


    private static void SetProvider(IServiceProvider prv) => _serviceProvider = prv;
    private static IServiceCollection GetServiceCollection() => _serviceCollection;

    private static void SetServiceCollection(IServiceCollection prv) => _serviceCollection = prv;

    public static T Resolve<T>()
    {
        try
        {
            // Uses GetService, so an unregistered reference type T yields null rather than an
            // exception; exceptions raised while resolving are logged and rethrown.
            return GetProvider() != null ? GetProvider().GetService<T>() :
                   default;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Failed to resolve service type {Type}", typeof(T));
            throw;
        }
    }
        

    public static Type ResolveType<T>()
    {
        if (GetServiceCollection() == null)
        {
            throw new UnknownDiTypeException("Unregistered type, ServiceCollection has not been set");
        }
        // Results are cached per service type, so later lookups skip the scan of the collection.
        if (serviceLookup.TryGetValue(typeof(T), out var type))
        {
            return type;
        }

        // Takes the first registration for T; one made by factory or instance has no
        // ImplementationType and ends in the Unregistered type exception.
        var service = GetServiceCollection().FirstOrDefault(i => i.ServiceType == typeof(T));
        if (service?.ImplementationType != null)
        {
            serviceLookup[typeof(T)] = service.ImplementationType;
            return service.ImplementationType;
        }

        throw new UnknownDiTypeException("Unregistered type");
    }
}
