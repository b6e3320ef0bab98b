using MelveVia.Migrate.Migration.Core;
using ObbeNo.Domain.Connections.Exceptions;

namespace ObbeNo.Domain.Connections;

/// <summary>
/// Hands a connection made from a configuration to the platform's connection service, the one of
/// the registered <see cref="IPlatformConnectionService{TParams,TDetails}"/>s that keeps it.
/// </summary>
public class PlatformConnectionCreator : IPlatformConnectionCreator
{
    private readonly Lazy<IReadOnlyList<IConfigurationConnectionStore>> _stores;

    public PlatformConnectionCreator(IServiceProvider serviceProvider)
    {
        ArgumentNullException.ThrowIfNull(serviceProvider);

        // Every connection service derives from PlatformConnectionServiceBase, and each is
        // registered under its closed IPlatformConnectionService.
        _stores = new(() => typeof(PlatformConnectionCreator).Assembly.GetTypes()
            .Where(t => !t.IsAbstract)
            .Select(GetServiceBase)
            .OfType<Type>()
            .Select(b => serviceProvider.GetService(typeof(IPlatformConnectionService<,>).MakeGenericType(b.GetGenericArguments())))
            .OfType<IConfigurationConnectionStore>()
            .ToList());
    }

    public PlatformConnectionSetting Create(string name, PlatformConnectionType connectionType, int platform, Configuration configuration)
    {
        var store = _stores.Value.FirstOrDefault(s => s.Keeps(connectionType, platform))
                    ?? throw new UnsupportedConnectionTypeException($"No connection keeps platform {platform} of type {connectionType}.");
        return store.Create(name, connectionType, platform, configuration);
    }

    private static Type? GetServiceBase(Type type)
    {
        for (var current = type.BaseType; current != null; current = current.BaseType)
        {
            if (current.IsGenericType && current.GetGenericTypeDefinition() == typeof(PlatformConnectionServiceBase<,>))
            {
                return current;
            }
        }

        return null;
    }
}
