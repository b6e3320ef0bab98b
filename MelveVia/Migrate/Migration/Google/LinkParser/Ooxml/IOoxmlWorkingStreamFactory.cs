/*
 * Creates a working stream, given an expected file size that may be unknown.
 */
using System.IO;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

public interface IOoxmlWorkingStreamFactory
{
    Stream Create(long? fileSize);
}
