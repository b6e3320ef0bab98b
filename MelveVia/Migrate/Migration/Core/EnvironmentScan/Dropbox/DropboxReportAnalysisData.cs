/*
 * Adds Dropbox team folder and team file totals to the shared file report data.
 */
namespace MelveVia.Migrate.Migration.Core.EnvironmentScan.Dropbox;

public class DropboxReportAnalysisData : FileReportDataBase
{
    public DropboxReportAnalysisData() : base()
    {
        
    }
    /// <summary>
    /// Only the base data is handed on, so the three team totals stay at zero until they are set.
    /// </summary>
    public DropboxReportAnalysisData(FileReportDataBase data) : base(data)
    {
       
    }

    public long TeamFoldersCount { get; set; }
    public long TeamFilesSize { get; set; }
    public long TeamFilesCount { get; set; }
}
