using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Google.LinkParser.Ooxml;

// The rewrite step of the binary rewriter, with the parts the constructor takes: the Drive I/O,
// the working stream factory and one rewriter per Office format.
public sealed partial class OoxmlBinaryRewriter
{
    /// <summary>
    /// Downloads the file into a working stream, lets the rewriter of its format replace the
    /// links in place, and uploads the stream back over the file only when a link was replaced.
    /// An unsupported type or a failure gives a failed result instead of an exception.
    /// </summary>
    private LinkUpdateResult Rewrite(string fileId, string mimeType, string serviceEmail, long? fileSize)
    {
        var documentType = OoxmlBinaryMimeTypes.TypeOf(mimeType);
        if (documentType == null)
        {
            return new LinkUpdateResult { Failed = true, FailureReason = $"Unsupported MIME type: {mimeType}" };
        }

        try
        {
            using Stream working = streamFactory.Create(fileSize);
            driveIo.Download(fileId, serviceEmail, working);
            working.Position = 0;

            var result = documentType.Value switch
            {
                OoxmlDocumentType.Word => wordRewriter.Process(working),
                OoxmlDocumentType.Excel => excelRewriter.Process(working),
                _ => powerPointRewriter.Process(working),
            };

            if (!result.Failed && result.LinksReplaced > 0)
            {
                working.Position = 0;
                driveIo.Upload(fileId, serviceEmail, working, mimeType);
            }

            return result;
        }
        catch (Exception ex)
        {
            logger.Error(ex, "Unable to rewrite links in {FileId} ({MimeType})", fileId, mimeType);
            return new LinkUpdateResult { Failed = true, FailureReason = ex.Message };
        }
    }
}
