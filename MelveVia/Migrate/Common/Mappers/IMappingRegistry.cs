/*
 * Looks up a typed mapper. NotNullWhen(true) marks the out value as non-null whenever this returns
 * true.
 */
using System.Diagnostics.CodeAnalysis;

namespace MelveVia.Migrate.Common.Mappers;

public interface IMappingRegistry
{
    bool TryResolve<TSource, TDestination>([NotNullWhen(true)] out IMappingService<TSource, TDestination>? mappingService);
}
