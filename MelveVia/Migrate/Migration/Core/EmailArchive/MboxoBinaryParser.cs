/*
 * Reads From-separated mbox archives line by line, writing lines to the output until a separator
 * line follows written content. Because a message's separator is read at the end of the previous
 * call, the identifier parsed from it is kept in _nextMailItemIdentifier between calls and
 * reported on the next one. For Mboxo and MboxRd, lines matching the quoted-separator patterns
 * have BinaryQuote.Length bytes skipped at their start before being written.
 */
using System.IO;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public class MboxoBinaryParser : MboxBinaryParser
    {
        private readonly FileSystemArchiveFormatType _fileType;

        public MboxoBinaryParser(Stream stream, FileSystemArchiveFormatType formatType, string encoding = null) : base(
            stream, encoding)
        {
            _fileType = formatType;
        }

        public MboxoBinaryParser(string fileName, FileSystemArchiveFormatType formatType) : base(fileName)
        {
            _fileType = formatType;
        }

        public override void GetNextEmail(Stream outStream, out string identifier)
        {
            identifier = null;
            using var memoryStream = new MemoryStream(1024);
            while (_mboxStream.ReadLineOfBytes(BinaryLineBreak, memoryStream) != -1)
            {
                if (ByteParserExtensions.StartsWith(memoryStream.GetBuffer(), BinarySeparator))
                {
                    //Don't want to attempt to set 'identifier' if it has a value... it will return false
                    if (string.IsNullOrEmpty(_nextMailItemIdentifier))
                    {
                        //If identifier does not have a value, 
                        if (string.IsNullOrEmpty(identifier))
                        {
                            //Set identifier to the cleaned identifier
                            identifier = CleanIdentifier(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                            // The sentinel marks that the first separator was seen. Trace: on the
                            // first call "From a@xxx " sets identifier "a"; then "From b@xxx "
                            // leaves it, stores "b" and returns; the next call reports "b".
                            _nextMailItemIdentifier = NEEDS_SET_FOR_LOGIC;
                        }
                    }
                    else
                    {
                        //identifier will be the previous id
                        if (string.IsNullOrEmpty(identifier))
                        {
                            identifier = _nextMailItemIdentifier;
                        }

                        //_nextMailItemIdentifier will be the current id
                        _nextMailItemIdentifier =
                            CleanIdentifier(memoryStream.GetBuffer(), 0, (int)memoryStream.Length);
                    }

                    // A separator before any output, such as the file's first line, is skipped;
                    // one after output ends this message and leaves the stream just past it.
                    if (outStream.Length > 0)
                    {
                        return;
                    }

                    continue;
                }

                var startPos = GetLineStartPos(memoryStream.GetBuffer());

                outStream.Write(memoryStream.GetBuffer(), startPos, (int)memoryStream.Length - startPos);
            }

            // At the end of the stream the last message takes the identifier stored from its own
            // separator.
            if (string.IsNullOrEmpty(identifier))
            {
                identifier = _nextMailItemIdentifier;
            }
        }

        public int GetLineStartPos(byte[] line)
        {
            return _fileType switch
            {
                FileSystemArchiveFormatType.MboxRd when ByteParserExtensions.StartsWith(line, BinaryQuote, BinarySeparator) => BinaryQuote.Length,
                FileSystemArchiveFormatType.Mboxo when ByteParserExtensions.StartsWith(line, MboxoReplaceFrom) => BinaryQuote.Length,
                _ => 0
            };
        }
    }
}
