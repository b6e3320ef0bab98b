using System;
using System.IO;

namespace MelveVia.Migrate.Migration.Core.EmailArchive;

public partial class MailArchiveExporter
{
    /// <summary>
    /// Reads the messages of one archive with the given parser, one at a time, and hands each to
    /// ProcessMailMessage, until the parser returns an empty message or the migration is stopped.
    /// In deprovisioning mode each message is written to an encrypted temporary file, which
    /// FinalizeRfc822Item moves into the message store; otherwise it is read into memory. A message
    /// that fails is recorded as an export failure and the next one is read.
    /// </summary>
    private void ProcessMessages(string filePath, string folderName, bool hasCachedLabels, MboxBinaryParser parser, bool isChat)
    {
        int readCount = 0;
        while (!Controller.Stop)
        {
            string tempFile = _configuration.IsDeprovisioningMode
                ? Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".eml")
                : null;
            IInternalMailMessage message = MailMessageFactory.Create(_configuration, _userConfiguration.ImportName);
            try
            {
                using (Stream stream = GetStreamForDeprovisioningMode(tempFile))
                {
                    parser.GetNextEmail(stream, out _);
                    if (stream.Length == 0)
                    {
                        break;
                    }

                    readCount++;
                    if (_configuration.IsDeprovisioningMode)
                    {
                        if (FinalizeRfc822Item(tempFile, stream, message))
                        {
                            continue;
                        }
                    }
                    else if (!message.SetFromMimeBytes(((MemoryStream)stream).ToArray()))
                    {
                        logger.Warn("Message {0} of archive '{1}' could not be read", readCount, filePath);
                        ItemResult.RecordItemExportFailure(_configuration, null, _userConfiguration.ImportName, MessageType.Message,
                            $"Message {readCount} of archive '{filePath}' could not be read", _statistics);
                        continue;
                    }
                }

                ProcessMailMessage(message, filePath, folderName, hasCachedLabels, isChat);
            }
            catch (MailArchiveExportException ex)
            {
                logger.Warn(ex, "Message {0} of archive '{1}' skipped", readCount, filePath);
                ItemResult.RecordItemExportFailure(_configuration, message.Id, _userConfiguration.ImportName, MessageType.Message, ex.Message, _statistics);
            }
            finally
            {
                message.Dispose();
                if (tempFile != null && File.Exists(tempFile))
                {
                    File.Delete(tempFile);
                }
            }
        }

        logger.Debug("Read {0} messages from archive '{1}', {2} imported so far", readCount, filePath, _importCount);
    }
}
