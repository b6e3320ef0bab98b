/*
 * Builds an instance of the requested InternalBase subtype and asks it to load the given id. It
 * returns the loaded object, or null when Load reports failure.
 */
using NLog;
using System;

namespace MelveVia.Migrate.Migration.Core
{
    public class InternalObjectLoader : IInternalObjectLoader
    {
        public InternalObjectLoader()
        {
        }

        public T Load<T>(string id, Configuration configuration, string userId) where T : InternalBase
        {
            // T needs a public constructor that takes (Configuration, string). InternalMatter and
            // InternalObjectCache both have one. Without it, Activator.CreateInstance throws
            // MissingMethodException.
            T obj = (T)Activator.CreateInstance(typeof(T), configuration, userId);
            if (obj.Load(id))
            {
                return obj;
            }
            return null;
        }
    }
}
