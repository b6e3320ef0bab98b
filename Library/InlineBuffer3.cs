/*
 * Inline array storing exactly three T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(3)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer3<T>
{
    T element;
}
