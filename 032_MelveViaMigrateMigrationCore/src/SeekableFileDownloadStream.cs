using System;
using System.IO;
using MelveVia.Migrate.Migration.Core.Interfaces;

namespace MelveVia.Migrate.Migration.Core;

/// <summary>
/// A read-only, seekable stream over a document that is downloaded in byte ranges: a read at a
/// position outside the chunk held asks the source for the chunk starting there (the range's end
/// is inclusive, as in an HTTP Range header), so a reader can seek back and read again, as a
/// resumed upload does.
/// </summary>
public class SeekableFileDownloadStream : Stream
{
    private readonly InternalDocument _document;
    private readonly GetSourceStreamDelegate _getRange;
    private readonly long _length;
    private readonly int _chunkSize;
    private byte[] _chunk = Array.Empty<byte>();
    private long _chunkStart;
    private long _position;

    public SeekableFileDownloadStream(InternalDocument document, long length, GetSourceStreamDelegate getRange, int chunkSize = 8 * 1024 * 1024)
    {
        if (length < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(length));
        }

        if (chunkSize <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(chunkSize));
        }

        _document = document;
        _getRange = getRange ?? throw new ArgumentNullException(nameof(getRange));
        _length = length;
        _chunkSize = chunkSize;
    }

    public override bool CanRead => true;

    public override bool CanSeek => true;

    public override bool CanWrite => false;

    public override long Length => _length;

    public override long Position
    {
        get => _position;
        set => Seek(value, SeekOrigin.Begin);
    }

    public override int Read(byte[] buffer, int offset, int count)
    {
        if (_position >= _length || count == 0)
        {
            return 0;
        }

        if (_position < _chunkStart || _position >= _chunkStart + _chunk.Length)
        {
            LoadChunk(_position);
        }

        var available = (int)(_chunkStart + _chunk.Length - _position);
        var read = Math.Min(count, available);
        Array.Copy(_chunk, _position - _chunkStart, buffer, offset, read);
        _position += read;
        return read;
    }

    public override long Seek(long offset, SeekOrigin origin)
    {
        var target = origin switch
        {
            SeekOrigin.Begin => offset,
            SeekOrigin.Current => _position + offset,
            _ => _length + offset,
        };
        if (target < 0)
        {
            throw new IOException("An attempt was made to move the position before the beginning of the stream.");
        }

        _position = target;
        return _position;
    }

    public override void Flush()
    {
    }

    public override void SetLength(long value) => throw new NotSupportedException();

    public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();

    private void LoadChunk(long start)
    {
        var end = Math.Min(start + _chunkSize, _length) - 1;
        using var source = _getRange(_document, start, end);
        using var copy = new MemoryStream();
        source.CopyTo(copy);
        if (copy.Length == 0)
        {
            throw new EndOfStreamException($"No bytes were returned for the range {start}-{end}.");
        }

        _chunk = copy.ToArray();
        _chunkStart = start;
    }
}
