/*
 * Registers the resource-based localization provider as a singleton, then builds a service
 * provider right away so the static Localizer is initialized during registration; the collection
 * is returned for chaining.
 */
using Microsoft.Extensions.DependencyInjection;
using ObbeNo.Localization;

public static class LocalizationServiceCollectionExtensions
{
    public static IServiceCollection AddLocalizationProviderAndInit(this IServiceCollection services)
    {
        services.AddSingleton<ILocalizationProvider, ResourceLocalizationProvider>();

        var serviceProvider = services.BuildServiceProvider();
        var localizationProvider = serviceProvider.GetRequiredService<ILocalizationProvider>();
        Localizer.Init(localizationProvider);

        return services;
    }
}
