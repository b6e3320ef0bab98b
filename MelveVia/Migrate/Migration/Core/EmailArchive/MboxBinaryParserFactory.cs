/*
 * Picks the parser for an archive format: MboxRd and Mboxo share the line-based parser, Mboxrv and
 * Mboxcl share the Content-Length parser, and Eml and Msg each get their own. The path is checked
 * for emptiness before any parser opens it, and any other format throws
 * ArgumentOutOfRangeException.
 */
using System;
using MelveVia.Migrate.Common;
using static MelveVia.Migrate.Migration.Core.FileSystemArchiveFormatType;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public static class MboxBinaryParserFactory
    {
        public static MboxBinaryParser GetParserForSelectedFormat(FileSystemArchiveFormatType format,
            string filePath)
        {
            ThrowIf.Argument.IsEmpty(filePath, nameof(filePath));

            switch (format)
            {
                case MboxRd:
                case Mboxo:
                    return new MboxoBinaryParser(filePath, format);
                case Mboxrv:
                case Mboxcl:
                    return new MboxClBinaryParser(filePath, format);
                case Eml:
                    return new EmlBinaryParser(filePath);
                case Msg:
                    return new MsgBinaryParser(filePath);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

    }
}
