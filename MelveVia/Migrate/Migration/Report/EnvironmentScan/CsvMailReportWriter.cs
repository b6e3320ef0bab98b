/*
 * Turns per-user mail scan results into up to two CSV files in the output folder: one summary row
 * per user and one row per recorded scan error. A user goes into the summary when they have at
 * least one email or no errors. So a user with no emails and only errors appears only in the error
 * file. Each file is written only when it has rows, and it replaces any file of the same name. The
 * method returns the names, not full paths, of the files it wrote; an exception is logged and the
 * list built so far is returned.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core.EnvironmentScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Email;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan.Orchestration;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using CsvHelper;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Report.EnvironmentScan
{
    public class CsvMailReportWriter : ICsvMailReportWriter
    {
        /// <summary>
        /// Named after the class so its Debug and Error messages can be filtered by that name.
        /// </summary>
        private readonly Logger _logger = LogManager.GetLogger(nameof(CsvMailReportWriter));
        public CsvMailReportWriter()
        {
        }

        /// <summary>
        /// outputFolder has to exist already, since FileStream creates the file but not its folder;
        /// the resulting exception is logged by the catch below and an empty list comes back.
        /// showAdditionalInformation only reaches the summary column mapping.
        /// </summary>
        public List<string> GenerateReports(MailScanResults results, string outputFolder, bool showAdditionalInformation)
        {
            var csvFiles = new List<string>();
            try
            {
                _logger.Debug("Preparing report data.");
                // Example: a user with 0 emails and 2 errors fails both tests and is left out,
                // while a user with 0 emails and no errors is kept as an empty row. Sizes become
                // text through StringUtil.StrFormatByteSizeCustom with 2 as its second argument.
                // The label or folder collection becomes its count, and null newest or oldest
                // dates stay null instead of becoming text.
                var reportRecords = results.UserEmails.Where(m => m.Value.TotalEmails > 0 || m.Value.Errors.Count == 0).Select(m => new MailReportScanUnit
                {
                    Name = m.Value.User,
                    AverageSize = StringUtil.StrFormatByteSizeCustom(m.Value.AverageSize, 2),
                    TotalSize = StringUtil.StrFormatByteSizeCustom(m.Value.TotalSize, 2),
                    TotalAttachmentSize = StringUtil.StrFormatByteSizeCustom(m.Value.TotalAttachmentSize, 2),
                    FoldersUnderInbox = m.Value.FoldersUnderInbox,
                    LabelsOrFolders = m.Value.LabelsOrFolders.LongCount(),
                    MultipleLabelsOrFolders = m.Value.MultipleLabelsOrFolders,
                    NewestItem = m.Value.NewestItem?.ToString(DateTimeFormat.Full),
                    OldestItem = m.Value.OldestItem?.ToString(DateTimeFormat.Full),
                    ReservedLabelsOrFolders = m.Value.ReservedLabelsOrFolders,
                    SharedLabelsOrFolders = m.Value.SharedLabelsOrFolders,
                    TotalArchived = m.Value.Archived,
                    TotalEncrypted = m.Value.Encrypted,
                    TotalEmails = m.Value.TotalEmails,
                    MailboxType = m.Value.MailboxType,
                    HasArchiveMailbox = m.Value.HasArchiveMailbox,
                }).ToList();

                if (reportRecords.Count > 0)
                {
                    var reportPath = Path.Combine(outputFolder, FileNameTemplates.PostExecutionMailScanReport);
                    _logger.Debug($"Writing post-migration scan report '{reportPath}' with {reportRecords.Count} entries.");
                    // Create truncates any file from an earlier run, so none of its trailing bytes
                    // remain. Disposing the CsvWriter flushes and closes the stream chain.
                    using (var writer = new CsvWriter(new StreamWriter(new FileStream(reportPath, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8), CultureInfo.InvariantCulture))
                    {
                        // The mapping built from showAdditionalInformation decides which columns
                        // appear; it has to be registered before WriteRecords, which writes the
                        // header and every row.
                        writer.Context.RegisterClassMap(new MailReportScanUnitCsvMapping(showAdditionalInformation));
                        writer.WriteRecords(reportRecords);
                    }
                    // Only the file name is recorded, so a caller combines it with outputFolder to
                    // locate the file.
                    csvFiles.Add(FileNameTemplates.PostExecutionMailScanReport);
                    _logger.Debug($"Generated {FileNameTemplates.PostExecutionMailScanReport}.");
                }

                var errors = new List<ScanError>();
                // Flattens each user's error list into one row per error, tagged with that user's
                // name; users with 1, 0 and 2 errors give 3 rows. The null-conditional test passes
                // over users whose Errors is null.
                results.UserEmails.Where(x => x.Value.Errors?.Count > 0)
                    .Select(x => x.Value.Errors.Select(error => new ScanError(x.Value.User, error))).ToList().ForEach(errors.AddRange);

                if (errors.Count > 0)
                {
                    var reportPath = Path.Combine(outputFolder, FileNameTemplates.PostExecutionMailScanReportError);
                    _logger.Debug($"Writing post-migration mail scan error report '{reportPath}' with {errors.Count} entries.");
                    using (var writer = new CsvWriter(new StreamWriter(new FileStream(reportPath, FileMode.Create, FileAccess.ReadWrite), Encoding.UTF8), CultureInfo.InvariantCulture))
                    {
                        writer.Context.RegisterClassMap(new ScanErrorCsvMapping());
                        writer.WriteRecords(errors);
                    }

                    csvFiles.Add(FileNameTemplates.PostExecutionMailScanReportError);
                    _logger.Debug($"Generated {FileNameTemplates.PostExecutionMailScanReportError}.");

                }
                _logger.Debug("Finished generating user-specific mail scan detailed reports.");
            }
            catch (Exception e)
            {
                // Catching here keeps a failed write from propagating; if the error report fails
                // after the summary was written, the returned list still names the summary.
                _logger.Error(e, "Failed to generate user-specific mail scan detailed reports");
            }
            return csvFiles;
        }
    }
}
