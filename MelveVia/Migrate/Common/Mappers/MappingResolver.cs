/*
 * Implements IMappingService by asking an injected registry for a mapper from TSource to
 * TDestination and delegating the conversion to it. It rejects a null source before the lookup and
 * throws when no mapper is found.
 */
using System;

namespace MelveVia.Migrate.Common.Mappers
{
    public class MappingResolver : IMappingService
    {
        private readonly IMappingRegistry _registry;

        public MappingResolver(IMappingRegistry registry)
        {
            _registry = registry ?? throw new ArgumentNullException(nameof(registry));
        }

        public TDestination Map<TSource, TDestination>(TSource source)
        {
            ThrowIf.Argument.IsNull(source, nameof(source));

            if (_registry.TryResolve<TSource, TDestination>(out var mapper))
            {
                return mapper.Map(source);
            }
            // For example, Map<User, UserDto> with no mapper reports "No mapping service found for
            // User to UserDto". Name omits namespaces and generic arguments.
            throw new InvalidOperationException($"No mapping service found for {typeof(TSource).Name} to {typeof(TDestination).Name}");
        }
    }
}
