/*
 * Base for the archive parsers: it holds the source stream, the text encoding detected for it, and
 * byte forms of the mbox markers that subclasses match against raw lines. Callers create a
 * subclass, call GetNextEmail repeatedly to copy one message at a time into an output stream, then
 * dispose it to close the source. Encoding is detected by feeding the stream to the Ude charset
 * detector and then rewinding it, so the source must be seekable.
 */
using System;
using System.IO;
using System.Text;
using MelveVia.Migrate.Common;
using Ude;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public abstract class MboxBinaryParser : IDisposable
    {
        // This exists to help prevent accidentally using unset values
        public const string NEEDS_SET_FOR_LOGIC = "NeedsSetForLogic";

        public const string Quote = ">";
        public const string Separator = "From ";
        public const string ContentLengthField = "Content-Length:";
        public const string NewLine = "\n";
        public const string IdentifierEnd = "@xxx ";

        private byte[] _binaryContentLength;
        private byte[] _binaryLineBreak;
        private byte[] _binaryQuote;
        private byte[] _binarySeparator;
        private Encoding _encoding;
        protected string _fileName;
        private byte[] _mboxoReplaceFrom;
        protected Stream _mboxStream;
        protected string _nextMailItemIdentifier;

        protected MboxBinaryParser(string fileName)
        {
            // An empty name leaves the stream and the encoding unset, so a subclass can open its
            // file itself later.
            if (string.IsNullOrEmpty(fileName)) return;

            _fileName = fileName;
            Encoding = GetEncoding(fileName);

            _mboxStream = File.OpenRead(fileName);
        }

        protected MboxBinaryParser(Stream stream, string encoding = null)
        {
            if (stream == null) return;
            Encoding = encoding == null ? GetEncoding(stream) : Encoding.GetEncoding(encoding);
            _mboxStream = stream;
        }

        public Encoding Encoding
        {
            get => _encoding;
            set => _encoding = value;
        }

        /// <summary>
        /// These byte patterns are encoded on first use and cached, so Encoding must be set before
        /// any of them is read; changing it afterwards does not rebuild them.
        /// </summary>
        protected byte[] BinaryContentLength => _binaryContentLength ??= Encoding.GetBytes(ContentLengthField);

        protected byte[] BinaryLineBreak => _binaryLineBreak ??= Encoding.GetBytes(NewLine);

        protected byte[] BinaryQuote => _binaryQuote ??= Encoding.GetBytes(Quote);

        protected byte[] BinarySeparator => _binarySeparator ??= Encoding.GetBytes(Separator);

        /// <summary>
        /// A newline followed by the quote and the separator, i.e. a "&gt;From " line.
        /// </summary>
        public byte[] MboxoReplaceFrom => _mboxoReplaceFrom ??= Encoding.GetBytes($"{NewLine}{Quote}{Separator}");

        /// <summary>
        /// Decodes as UTF-8 whatever Encoding is, drops the first five characters (the length of
        /// Separator) and keeps the text up to IdentifierEnd, e.g. "From 42@xxx Mon" gives "42";
        /// returns null for empty text or when IdentifierEnd is absent.
        /// </summary>
        protected string CleanIdentifier(byte[] bytes, int startPos, int length)
        {
            var text = Encoding.UTF8.GetString(bytes, startPos, length);
            if (!string.IsNullOrEmpty(text))
            {
                text = text.Substring(5);
                var endPos = text.IndexOf(IdentifierEnd);
                if (endPos != -1)
                {
                    text = text.Substring(0, endPos);
                    return text;
                }
            }

            return null;
        }

        public abstract void GetNextEmail(Stream outStream, out string identifier);

        public void Dispose()
        {
            if (_mboxStream != null)
            {
                _mboxStream.Dispose();
            }
        }

        public static Encoding GetEncoding(string filename)
        {
            using var stream = File.OpenRead(filename);
            return GetEncoding(stream);
        }

        /// <summary>
        /// Detect the encoding of the text contained in a stream
        /// </summary>
        /// 
        /// <returns>The detected encoding, or if detection fails UTF8 encoding</returns>
        public static Encoding GetEncoding(Stream stream)
        {
            ICharsetDetector detector = new CharsetDetector();
            try
            {
                detector.Feed(stream);
            }
            finally
            {
                // Rewinding in finally leaves the stream at its start even if detection throws, so
                // parsing begins at the first byte.
                stream.Seek(0, SeekOrigin.Begin);
            }

            if (string.IsNullOrEmpty(detector.Charset))
            {
                //If detection fails, return UTF8
                return Encoding.UTF8;
            }

            return Encoding.GetEncoding(detector.Charset);
        }
    }
}
