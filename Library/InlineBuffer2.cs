/*
 * Inline array storing exactly two T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(2)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer2<T>
{
    T element;
}
