/*
 * Captures a Drive file's modified date, possibly null, so that Restore can write it back later.
 */
using System;

namespace MelveVia.Migrate.Migration.Google.LinkParser;

public interface IDriveModifiedDatePreserver
{
    DateTime? Capture(string fileId, string serviceEmail);

    void Restore(string fileId, string serviceEmail, DateTime? modifiedDate);
}
