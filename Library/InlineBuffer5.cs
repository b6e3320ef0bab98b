/*
 * Inline array storing exactly five T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(5)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer5<T>
{
    T element;
}
