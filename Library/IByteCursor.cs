/*
 * Declares indexed byte reads and writes over a resettable, clonable, disposable source.
 */
using System;

internal interface IByteCursor : IDisposable
{
    void ReadAt(int index, out byte value);
    int GetLength();
    void WriteAt(int index, ref byte value);
    void Reset();
    IByteCursor Clone();
}
