/*
 * Contract for a disposable byte sequence: read by index, adjusted by ref, cleared, duplicated.
 */
using System;

internal interface IByteBuffer : IDisposable
{
    int GetLength();

    void GetByteAt(int index, out byte value);

    void AdjustByteAt(int index, ref byte value);

    void Clear();

    IByteBuffer Duplicate();
}
