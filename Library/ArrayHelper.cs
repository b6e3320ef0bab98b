/*
 * Reports whether an array has any elements, and throws ArgumentNullException without a parameter
 * name when the array is null.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
internal static class ArrayHelper
{
    internal static bool HasElements<T>(T[] items)
    {
        if (items == null)
        {
            throw new ArgumentNullException();
        }
        return items.Length != 0;
    }
}
