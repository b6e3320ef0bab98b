/*
 * Offers two mapping shapes: one fixed per type pair, with a contravariant source and covariant
 * destination, and one generic per call.
 */
namespace MelveVia.Migrate.Common.Mappers
{
    public interface IMappingService<in TSource, out TDestination>
    {
        TDestination Map(TSource source);
    }

    public interface IMappingService
    {
        TDestination Map<TSource, TDestination>(TSource source);
    }
}
