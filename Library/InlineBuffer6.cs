/*
 * Inline array storing exactly six T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(6)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer6<T>
{
    T element;
}
