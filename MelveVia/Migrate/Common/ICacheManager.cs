/*
 * Provides get-or-add lookup by key with an absolute expiry, split into class and struct generic
 * methods.
 */
using System;

namespace MelveVia.Migrate.Common
{
    public interface ICacheManager
    {
        T GetOrAddClass<T>(string key, Func<T> valueFactory, DateTime expires) where T : class;
        T GetOrAddStruct<T>(string key, Func<T> valueFactory, DateTime expires) where T : struct;
    }
}
