/*
 * Provides a membership test. Because T is contravariant, an IContains<object> can stand in for an
 * IContains<string>.
 */
namespace MelveVia.Migrate.Common
{
    public interface IContains<in T>
    {
        bool Contains(T item);
    }
}
