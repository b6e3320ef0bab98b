/*
 * Serves a single .eml file through the mbox parser interface as one message. The first
 * GetNextEmail call copies the file to the output stream. Every later call returns without writing
 * anything, and identifier is always null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EmailArchive;

public class EmlBinaryParser : MboxBinaryParser
{
    private static readonly Logger Logger = LogManager.GetLogger(nameof(EmlBinaryParser));

    private bool ParsingCompleted;

    public EmlBinaryParser(string fileName) : base(string.Empty)
    {
        _fileName = fileName;
    }

    public override void GetNextEmail(Stream outStream, out string identifier)
    {
        identifier = null;

        if (ParsingCompleted)
        {
            return;
        }

        if (".eml".Equals(StringUtil.GetExtensionSafe(_fileName), StringComparison.OrdinalIgnoreCase))
        {
            using (FileStream fileStream = File.Open(_fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                fileStream.CopyTo(outStream);
            }
        }

        // Set even when the extension is not .eml, so such files produce no output on any call.
        ParsingCompleted = true;
    }
}
