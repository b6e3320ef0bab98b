/*
 * Inline array storing exactly four T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(4)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer4<T>
{
    T element;
}
