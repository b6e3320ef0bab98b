/*
 * Returns an array's first element, or the type's default when empty; a null array throws.
 */
namespace MelveVia.Migrate.Migration.Report;

internal static class ArrayHelper
{
    internal static T FirstElement<T>(T[] array)
    {
        if (array == null)
            throw new ArgumentNullException();
        return array.Length == 0 ? default : array[0];
    }}
