using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// A ResettableCryptoStream for RFC 822 messages. Written data passes on line by line, so the
    /// top-level header fields (Headers, unfolded, encoded words decoded) and whether a part is an
    /// attachment (HasAttachments) are known once the message is written. A line without its end
    /// is held back until more data or CompleteWrite comes, so the content, its length and its
    /// hashes are complete only after CompleteWrite.
    /// With modifyMessageIds, a message whose header block has no Message-ID gets one made from its
    /// headers (MessageIdHelper.AutoGenerateId) before the line that ends the block; that line
    /// counts in the destination hash only. Data whose first lines are no header fields (such as
    /// compressed content) passes on unchanged.
    /// </summary>
    public class Rfc822CryptoStream : ResettableCryptoStream
    {
        private readonly bool _collectHeaders;
        private readonly bool _detectAttachments;
        private readonly MemoryStream _pendingLine = new MemoryStream();
        private bool _inHeaders = true;
        private bool _isMessage = true;
        private string _lastHeaderName;

        public Rfc822CryptoStream(Stream stream, FileHashType sourceType = FileHashType.None,
            FileHashType destinationType = FileHashType.None)
            : base(stream, sourceType, destinationType)
        {
            _collectHeaders = true;
            _detectAttachments = true;
        }

        public Rfc822CryptoStream(string filePath, FileHashType sourceType = FileHashType.None,
            FileHashType destinationType = FileHashType.None,
            BackingFileOperation backingFileOperation = BackingFileOperation.Delete, bool modifyMessageIds = false,
            bool collectHeaders = true, bool detectAttachments = true)
            : base(filePath, sourceType, destinationType, backingFileOperation)
        {
            ModifyMessageIds = modifyMessageIds;
            _collectHeaders = collectHeaders;
            _detectAttachments = detectAttachments;
        }

        /// <summary>
        /// The top-level header fields by name (any case), each with its values in order.
        /// </summary>
        public Dictionary<string, List<string>> Headers { get; } = new(StringComparer.OrdinalIgnoreCase);

        public bool HasAttachments { get; private set; }

        public bool ModifyMessageIds { get; }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int start = offset;
            int end = offset + count;
            for (int i = offset; i < end; i++)
            {
                if (buffer[i] == (byte)'\n')
                {
                    _pendingLine.Write(buffer, start, i + 1 - start);
                    WritePendingLine();
                    start = i + 1;
                }
            }

            _pendingLine.Write(buffer, start, end - start);
        }

        /// <summary>
        /// Passes on the last line if it has no line end.
        /// </summary>
        public void CompleteWrite()
        {
            if (_pendingLine.Length > 0)
            {
                WritePendingLine();
            }

            Flush();
        }

        private void WritePendingLine()
        {
            byte[] line = _pendingLine.ToArray();
            _pendingLine.SetLength(0);
            string text = Encoding.UTF8.GetString(line).TrimEnd('\r', '\n');
            if (ModifyMessageIds && _inHeaders && text.Length == 0 && _isMessage && Headers.Count > 0 &&
                !Headers.ContainsKey("Message-ID"))
            {
                string id = MelveVia.Migrate.Migration.Core.MessageIdHelper.AutoGenerateId(Headers);
                byte[] added = Encoding.ASCII.GetBytes("Message-ID: <" + id + ">" + Encoding.ASCII.GetString(line));
                SkipSourceHash = true;
                base.Write(added, 0, added.Length);
                SkipSourceHash = false;
            }

            Inspect(text);
            // The base class encrypts the buffer in place, so it gets the copy.
            base.Write(line, 0, line.Length);
        }

        private void Inspect(string line)
        {
            if (_inHeaders)
            {
                if (line.Length == 0)
                {
                    _inHeaders = false;
                }
                else if (_collectHeaders || ModifyMessageIds)
                {
                    CollectHeaderLine(line);
                }
            }

            if (_detectAttachments && !HasAttachments &&
                line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase) &&
                line.IndexOf("attachment", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                HasAttachments = true;
            }
        }

        private void CollectHeaderLine(string line)
        {
            if ((line[0] == ' ' || line[0] == '\t') && _lastHeaderName != null)
            {
                // A folded line continues the last value.
                List<string> values = Headers[_lastHeaderName];
                values[values.Count - 1] += Decode(line);
                return;
            }

            int colon = line.IndexOf(':');
            if (colon <= 0 || line.Take(colon).Any(c => c < 33 || c > 126))
            {
                _isMessage = false;
                return;
            }

            _lastHeaderName = line.Substring(0, colon).Trim();
            if (!Headers.TryGetValue(_lastHeaderName, out List<string> existing))
            {
                existing = new List<string>();
                Headers[_lastHeaderName] = existing;
            }

            existing.Add(Decode(line.Substring(colon + 1).Trim()));
        }

        private static string Decode(string value)
        {
            return MimeKit.Utils.Rfc2047.DecodeText(Encoding.UTF8.GetBytes(value));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && _pendingLine.Length > 0)
            {
                CompleteWrite();
            }

            base.Dispose(disposing);
        }
    }
}
