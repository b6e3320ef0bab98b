/*
 * Adds WriteLine overloads to BinaryWriter that write raw bytes or UTF-8 text, each followed by a
 * CRLF pair.
 */
using System.IO;
using System.Text;

namespace MelveVia.Migrate.Common
{
    public static class BinaryWriterExtensions
    {
        public static readonly byte[] EOL = Encoding.UTF8.GetBytes("\r\n");

        public static void WriteLine(this BinaryWriter bw, byte[] ba)
        {
            bw.Write(ba);
            bw.Write(EOL);
        }

        public static void WriteLine(this BinaryWriter bw, string str)
        {
            // The string is turned into UTF-8 bytes first because BinaryWriter.Write(string) would
            // prefix it with its length.
            bw.Write(Encoding.UTF8.GetBytes(str));
            bw.Write(EOL);
        }

        public static void WriteLine(this BinaryWriter bw)
        {
            bw.Write(EOL);
        }
    }
}
