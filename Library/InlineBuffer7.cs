/*
 * Inline array storing exactly seven T elements contiguously inside the struct.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[InlineArray(7)]
[StructLayout(LayoutKind.Auto)]
internal struct InlineBuffer7<T>
{
    T element;
}
