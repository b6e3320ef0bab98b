using Microsoft.Extensions.DependencyInjection;

namespace ObbeNo.Domain;

/// <summary>
/// Registers the domain's own mappers.
/// </summary>
public static class RegisterDomainMappingExtension
{
    public static IServiceCollection RegisterDomainMapping(this IServiceCollection services)
    {
        ArgumentNullException.ThrowIfNull(services);

        return services;
    }
}
