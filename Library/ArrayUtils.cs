/// <summary>
/// Array helpers that throw ArgumentNullException on null: FirstOrDefault returns element zero, or
/// default(T) for an empty array, and HasElements reports whether the length is non-zero.
/// </summary>
[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Auto, CharSet = System.Runtime.InteropServices.CharSet.Auto)]
internal static class ArrayUtils
{
    internal static T FirstOrDefault<T>(T[] array)
    {
        if (array == null)
        {
            throw new System.ArgumentNullException();
        }
        if (array.Length != 0)
        {
            return array[0];
        }
        return default(T);
    }

    internal static bool HasElements<T>(T[] array)
    {
        if (array == null)
        {
            throw new System.ArgumentNullException();
        }
        return !(array.Length == 0);
    }
}
