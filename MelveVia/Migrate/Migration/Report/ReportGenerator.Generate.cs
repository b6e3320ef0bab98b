/*
 * Writes the run's HTML reports. Export and import item results are first grouped by user into two
 * dictionaries, which are built once and handed to every report. The summary report is written
 * when the report type is OverallOnly or Total. Then one user report is written, on a parallel
 * loop, for each entry still in the statistics list, and the dictionaries are cleared at the end.
 * Static members expose the Resources folder beside the entry assembly and the file names of the
 * cover and status images.
 */
namespace MelveVia.Migrate.Migration.Report;

using System.Reflection;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.TotalStats;
using TotalStatistics = MelveVia.Migrate.Migration.Core.TotalStats.TotalStatistics;

public class ReportGenerator
{
    /// <summary>
    /// Computed once, at type initialisation, from the entry assembly's folder with a trailing
    /// separator so a file name can be appended directly; e.g. an app in C:\App gives
    /// "C:\App\Resources\".
    /// </summary>
    private static string _resourceFileLocation = $"{Path.GetDirectoryName(Assembly.GetEntryAssembly()!.Location)}{Path.DirectorySeparatorChar}Resources{Path.DirectorySeparatorChar}";
    public static string ResourceFileLocation
    {
        get
        {
            return _resourceFileLocation;
        }
    }

    /// <summary>
    /// These are bare file names with no directory part.
    /// </summary>
    public static string CoverImage => $"MelveVia.png";
    public static string StatusImageSuccess => $"ic_check_circle_24px_green.png";
    public static string StatusImageWarning => $"ic_warning_24px_yellow.png";
    public static string StatusImageFailure => $"close_icon_red.png";
    public static string StatusImageInfo => $"ic_report_24px_grey.png";

    public static void GenerateHtmlReports(Configuration configuration, string location, string domain, TotalStatistics totalStatistics, List<IUserStatistics> userStatisticsList, List<ItemResultExport> exportResults, List<ItemResultImport> importResults, string averageExport, string averageImport, string runTime, string dateString, ReportType reportType)
    {
        Dictionary<string, List<ItemResultExport>> exportResultsDict = [];
        Dictionary<string, List<ItemResultImport>> importResultsDict = [];
        // The grouper fills the two empty dictionaries passed in, keyed per user, and the same
        // dictionaries are then read by the summary report and every user report.
        UserResultGrouper.GroupResultsByUser(userStatisticsList, exportResults, importResults, exportResultsDict, importResultsDict);

        // The summary file name comes from formatting ResourceReportFilename with the location and
        // date. The using declaration disposes the report as soon as this block ends.
        if (reportType == ReportType.OverallOnly || reportType == ReportType.Total)
        {
            using HtmlReport htmlReport = new(string.Format(Resources.ResourceReportFilename, location, dateString));
            htmlReport.GenerateFullReport(configuration, domain, totalStatistics, userStatisticsList, exportResultsDict, importResultsDict, averageExport, averageImport, runTime, location, dateString, reportType);
        }

        if (reportType == ReportType.Total)
        {
            //Clearing as after the summary report is generated, we do not use it anywhere else. This will prevent high memory usage when parallel user report generation is being done below.
            userStatisticsList.Clear();
        }

        // At most 50 user reports are written at once. Each iteration creates and disposes its own
        // HtmlReport and file, named location, separator, user-report prefix, sanitised user ID,
        // "-", date and HTML extension.
        _ = Parallel.ForEach(userStatisticsList, new ParallelOptions { MaxDegreeOfParallelism = 50 }, userStats =>
        {
            using HtmlReport htmlReport = new($"{location}{System.IO.Path.DirectorySeparatorChar}{Resources.ResourceUserReportFilename}{StringUtil.SanitiseUserId(userStats.UserId)}-{dateString}{Resources.ResourceHtmlFileType}");
            htmlReport.GenerateUserReport(configuration, domain, totalStatistics, userStats, exportResultsDict, importResultsDict, averageExport, averageImport, runTime, dateString);
        });

        // This runs only after every parallel iteration has finished, since Parallel.ForEach
        // returns when the whole loop completes.
        exportResultsDict.Clear();
        importResultsDict.Clear();
    }
}
