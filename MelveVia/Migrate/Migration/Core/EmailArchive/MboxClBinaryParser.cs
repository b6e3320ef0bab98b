/*
 * Reads mbox messages whose size comes from a Content-Length header rather than from the next
 * separator line. Each GetNextEmail call scans forward for the header, rewinds to where the scan
 * began, then copies that many bytes from there into the output. Messages are therefore consumed
 * back to back, and the position one call leaves is where the next call's scan starts.
 */
using System.IO;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public class MboxClBinaryParser : MboxBinaryParser
    {
        private readonly FileSystemArchiveFormatType _formatType;

        public MboxClBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
        {
            _formatType = formatType;
        }

        private int ReadContentLength()
        {
            // Saved so the header scan does not consume anything; the copy in GetNextEmail starts
            // from this point.
            var position = _mboxStream.Position;
            var size = 0;
            using var memoryStream = new MemoryStream(1024);

            _mboxStream.ReadLineOfBytes(BinaryLineBreak, memoryStream);

            while (!ByteParserExtensions.StartsWith(memoryStream.GetBuffer(), BinaryContentLength))
            {
                var readBytes = _mboxStream.ReadLineOfBytes(BinaryLineBreak, memoryStream);

                // A result of -1 means the end of the stream was reached with no Content-Length
                // line found.
                if (readBytes == -1)
                {
                    throw new MailArchiveExportException("Invalid mail archive. Could not find Content-Length");
                }
            }

            size = ParseLengthAmount(Encoding.GetString(memoryStream.GetBuffer(), 0, (int)memoryStream.Length));

            _mboxStream.Seek(position, SeekOrigin.Begin);

            return size;
        }

        public override void GetNextEmail(Stream outStream, out string identifier)
        {
            identifier = null;
            var contentSize = ReadContentLength();

            var remaining = _mboxStream.Length - _mboxStream.Position;
            if (remaining < 0)
            {
                remaining = 0;
            }

            // The size is capped at the bytes left, e.g. a header value of 500 with 300 bytes
            // remaining reads 300.
            if (contentSize > remaining)
            {
                contentSize = (int)remaining;
            }

            var msgAsBytes = new byte[contentSize];
            _mboxStream.Read(msgAsBytes, 0, contentSize);

            //Strip off the unnecessary >
            var startPos = GetLineStartPos(msgAsBytes);
            outStream.Write(msgAsBytes, startPos, msgAsBytes.Length - startPos);
        }

        private int ParseLengthAmount(string line)
        {
            // Removes the field name and surrounding whitespace, e.g. "Content-Length: 1234" gives
            // 1234; anything that is not a non-negative integer throws.
            var number = line
                .Replace(ContentLengthField, string.Empty)
                .Trim();

            if (int.TryParse(number, out var result) && result >= 0)
            {
                return result;
            }

            throw new MailArchiveExportException("Invalid mail archive. Could not parse line. Expected a number after 'Content Length:'. Was " + number);
        }

        private int GetLineStartPos(byte[] line)
        {
            //0 pos is > in mboxrv, and From  in mboxcl
            return _formatType switch
            {
                FileSystemArchiveFormatType.Mboxrv when ByteParserExtensions.StartsWith(line, MboxoReplaceFrom) => BinaryQuote.Length,
                _ => 0
            };
        }
    }
}
