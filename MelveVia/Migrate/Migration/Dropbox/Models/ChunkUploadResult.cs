/*
 * Carries the state of one chunked upload: the source document's identity, location, title, size
 * and ACLs, the session-finish argument that commits the upload, and a count of retry attempts.
 */
using System.Collections.Generic;
using MelveVia.Migrate.Migration.Core;
using Dropbox.Api.Files;

namespace MelveVia.Migrate.Migration.Dropbox.Models;

public class ChunkUploadResult
{
    public string DocumentId { get; set; }

    public string OriginalUriLocation { get; set; }

    public string OriginalLocation { get; set; }

    public string Title { get; set; }

    public long FileSize { get; set; }

    public List<AclItem> Acls { get; set; }

    public UploadSessionFinishArg UploadSessionFinishArg { get; set; }

    public int RetryAttempt { get; set; }
}
