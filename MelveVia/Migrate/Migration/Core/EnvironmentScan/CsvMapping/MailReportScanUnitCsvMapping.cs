/*
 * Defines how CsvHelper maps MailReportScanUnit rows to CSV. Each mapped property gets a header
 * text and a fixed column position. A constructor flag decides whether three extra columns are
 * added after the twelve base ones.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.MailScan;
using CsvHelper.Configuration;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;

public class MailReportScanUnitCsvMapping : ClassMap<MailReportScanUnit>
{
    /// <summary>
    /// Constructor
    /// </summary>
    public MailReportScanUnitCsvMapping(bool showAdditionalInformation)
    {
        // Shared counter that gives each Map call the next column position, so the base columns
        // get 0 through 11 in the order they are listed.
        int index = 0;
        
        Map(m => m.Name).Name("User Name").Index(index++);
        Map(m => m.TotalEmails).Name("Total Emails").Index(index++);
        Map(m => m.TotalArchived).Name("Total Archived Emails").Index(index++);
        Map(m => m.TotalEncrypted).Name("Total Encrypted Emails").Index(index++);
        Map(m => m.OldestItem).Name("Oldest item").Index(index++);
        Map(m => m.NewestItem).Name("Newest item").Index(index++);
        Map(m => m.TotalSize).Name("Total Size").Index(index++);
        Map(m => m.AverageSize).Name("Average Size").Index(index++);
        Map(m => m.LabelsOrFolders).Name("Number of labels or Folders").Index(index++);
        Map(m => m.MultipleLabelsOrFolders).Name("Mulitple Labels or Folders").Index(index++);
        Map(m => m.FoldersUnderInbox).Name("Folders Under Inbox").Index(index++);
        Map(m => m.SharedLabelsOrFolders).Name("Shared LabelsOrFolders under Labels").Index(index++);
        
        // When the flag is true, the three extra columns take positions 12, 13 and 14. When it is
        // false, they are not mapped and only twelve columns exist.
        if (showAdditionalInformation == true)
        {
            Map(m => m.MailboxType).Name("Mail Box Type").Index(index++);
            Map(m => m.HasArchiveMailbox).Name("Has Archive MailBox").Index(index++);
            Map(m => m.TotalAttachmentSize).Name("Total Attachment Size").Index(index++);
        }
    }
}
