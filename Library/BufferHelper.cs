using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

internal static class BufferHelper
{
    // changes buffer type so that the buffer can be read as a span of another element type.
    public static ReadOnlySpan<TElement> AsReadOnlySpan<TBuffer, TElement>(in TBuffer value, int length)
        => MemoryMarshal.CreateReadOnlySpan(ref Unsafe.As<TBuffer, TElement>(ref Unsafe.AsRef(value)), length);

    /// <summary>
    /// Treats the buffer as a sequence of TElement and returns a reference to the element at the given index.
    /// </summary>
    public static ref TElement GetRefAt<TBuffer, TElement>(ref TBuffer tempValue, int index)
        => ref Unsafe.Add(ref Unsafe.As<TBuffer, TElement>(ref tempValue), index);
}
