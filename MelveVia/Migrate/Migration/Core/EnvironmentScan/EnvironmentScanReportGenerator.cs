/*
 * Writes the end-of-scan reports for an environment scan. GenerateFileReport takes one report time
 * and writes a per-user CSV whose row type and column mapping depend on the report type. It then
 * adds a CSV of deferred file errors and, for SharePoint scans, a library CSV, and passes the
 * collected file names and the aggregated file statistics to the HTML file writer.
 * GenerateEmailReport reads the mail statistics once and gives them to both the CSV and HTML mail
 * writers. SortAndWriteResults and WriteUniqueFilesReport log their own exceptions and return an
 * empty name, which is then left out of the list.
 */
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics;
using MelveVia.Grpc.Common.Models;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.CsvMapping;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Report;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.SharePoint;
using MelveVia.Migrate.Migration.Core.EnvironmentScan.Statistics.File;
using MelveVia.Migrate.Migration.Core.Interfaces;
using CsvHelper;
using CsvHelper.Configuration;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace MelveVia.Migrate.Migration.Core.EnvironmentScan
{
    public class EnvironmentScanReportGenerator : IEnvironmentScanReportGenerator
    {
        private readonly IHtmlFileReportWriter _htmlFileReportWriter;
        private readonly IHtmlMailReportWriter _htmlMailReportWriter;
        private readonly IEnvironmentStatisticsAggregator _statisticsAggregator;
        private readonly IDbAccessCreator _dbAccessCreator;
        private readonly ICsvMailReportWriter _csvMailReportWriter;
        private readonly Configuration _configuration;

        /// <summary>
        /// Every dependency is required. A null one fails construction with ArgumentNullException,
        /// rather than failing later in the middle of report generation.
        /// </summary>
        public EnvironmentScanReportGenerator(
            Configuration configuration,
            IHtmlMailReportWriter htmlMailReportWriter,
            IHtmlFileReportWriter htmlFileReportWriter,
            IEnvironmentStatisticsAggregator statisticsAggregator,
            IDbAccessCreator dbAccessCreator,
            ICsvMailReportWriter csvMailReportWriter)
        {
            _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
            _htmlMailReportWriter = htmlMailReportWriter ?? throw new ArgumentNullException(nameof(htmlMailReportWriter));
            _htmlFileReportWriter = htmlFileReportWriter ?? throw new ArgumentNullException(nameof(htmlFileReportWriter));
            _statisticsAggregator = statisticsAggregator ?? throw new ArgumentNullException(nameof(statisticsAggregator));
            _dbAccessCreator = dbAccessCreator ?? throw new ArgumentNullException(nameof(dbAccessCreator));
            _csvMailReportWriter = csvMailReportWriter ?? throw new ArgumentNullException(nameof(csvMailReportWriter));
        }

        private static readonly Logger _logger = LogManager.GetLogger(nameof(EnvironmentScanReportGenerator));

        public void GenerateFileReport(BaseScanEnvironmentOptions options)
        {
            // A null options value only logs an error and returns, so the caller gets neither an
            // exception nor a report.
            if (options == null)
            {
                _logger.Error("Options can not be null");
                return;
            }

            try
            {
                // The time is taken once, so every CSV name in this run and the HTML summary share
                // the same timestamp.
                var reportDate = DateTime.Now;
                // The list holds bare file names, not full paths, and each file sits in
                // options.OutputFolderPath. The order is the unique-errors CSV, then the per-user
                // CSV, then the SharePoint library CSV appended below.
                var csvFilesPaths = PrepareUsersScanReport(options, _configuration, reportDate);

                if (options.ReportType == EnvironmentScanReportType.SharepointOneDrive || options.ReportType == EnvironmentScanReportType.SharePoint)
                {
                    var sharepointSitesReport = PrepareSharePointLibraryReport(options, _configuration, reportDate);

                    if (!string.IsNullOrEmpty(sharepointSitesReport))
                    {
                        csvFilesPaths.Add(sharepointSitesReport);
                    }
                }

                var fileReportStats = _statisticsAggregator.GetSummaryFileReport();

                // This call is skipped if any step above throws out of its own method; in that
                // case only the error below is logged.
                _htmlFileReportWriter.WriteFileReportSummary(fileReportStats, reportDate, csvFilesPaths, options);

            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on report generation");
            }
        }

        public void GenerateEmailReport(BaseScanEnvironmentOptions options)
        {
            // The check runs outside the try, so whatever it raises reaches the caller instead of
            // being logged by the handler below.
            ThrowIf.Argument.IsNull(options, nameof(options));

            try
            {
                // The statistics are fetched once, so the CSV files and the HTML report are built
                // from the same object.
                var mailResultStats = _statisticsAggregator.GetMailResultStats();

                var csvFilesPaths = _csvMailReportWriter.GenerateReports(mailResultStats, options.OutputFolderPath, options.ShowAdditionalInformation);

                _htmlMailReportWriter.GenerateReport(_configuration, options, mailResultStats, csvFilesPaths);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error on report generation");
            }
        }

        private List<string> PrepareUsersScanReport(BaseScanEnvironmentOptions options, Configuration configuration, DateTime reportDate)
        {
            List<string> denormalizedCsvFiles = new();
            string mainReportFile = string.Empty;

            // The report type picks the row type and its CSV mapping, and SharePoint and
            // SharepointOneDrive share one pair. A type with no case leaves mainReportFile empty,
            // so the result may hold only the unique-errors CSV, or nothing at all.
            switch (options.ReportType)
            {
                case EnvironmentScanReportType.GoogleDrive:
                    mainReportFile = SortAndWriteResults<GoogleDriveEnvironmentScanUnit, GoogleDriveEnvironmentScanUnitCsvMapping>(configuration, options, reportDate);
                    break;
                case EnvironmentScanReportType.FileSystem:
                    mainReportFile = SortAndWriteResults<FileSystemEnvironmentScanUnit, FileSystemEnvironmentScanUnitCsvMapping>(configuration, options, reportDate);
                    break;
                case EnvironmentScanReportType.Dropbox:
                    mainReportFile = SortAndWriteResults<DropboxEnvironmentScanUnit, DropboxEnvironmentScanUnitCsvMapping>(configuration, options, reportDate);
                    break;
                case EnvironmentScanReportType.SharePoint:
                case EnvironmentScanReportType.SharepointOneDrive:
                    mainReportFile = SortAndWriteResults<SharePointOneDriveEnvironmentScanUnit, SharePointOneDriveEnvironmentScanUnitCsvMapping>(configuration, options, reportDate);
                    break;
                case EnvironmentScanReportType.Box:
                    mainReportFile = SortAndWriteResults<BoxEnvironmentScanUnit, BoxEnvironmentScanUnitCsvMapping>(configuration, options, reportDate);
                    break;
            }

            var uniqueFilesReportFile = WriteUniqueFilesReport(options, reportDate);

            if (!string.IsNullOrEmpty(uniqueFilesReportFile))
            {
                denormalizedCsvFiles.Add(uniqueFilesReportFile);
            }

            if (!string.IsNullOrEmpty(mainReportFile))
            {
                denormalizedCsvFiles.Add(mainReportFile);
            }

            return denormalizedCsvFiles;
        }

        /// <summary>
        /// The method is generic over the row type T and its mapping R, so one body serves every
        /// source. Both need parameterless constructors because the manager and the mapping are
        /// created here. It returns the bare file name on success and an empty string when
        /// GenerateReport returns false or anything throws.
        /// </summary>
        private string SortAndWriteResults<T, R>(Configuration configuration, BaseScanEnvironmentOptions options, DateTime reportDate)
            where T : BaseEnvironmentScanUnit, new()
            where R : BaseEnvironmentScanUnitCsvMapping<T>, new()
        {
            try
            {
                var repositoryManager = new ScanReportUnitsManager<T>(configuration, _dbAccessCreator);
                var fileName = $"{""}{reportDate.FormatAsFolderString()}{BaseEnvironmentScanCsvMapping.CSV_EXT}";
                var outputFilePath = $@"{options.OutputFolderPath}{Path.DirectorySeparatorChar}{fileName}";
                // The ExportUserName of each ItemsToScan entry becomes the ignore list. Select is
                // deferred, so the list is only read when GenerateReport enumerates it.
                var ignoreList = options.ItemsToScan.Select(i => i.ExportUserName);
                bool generatedSuccessfully = repositoryManager.GenerateReport(outputFilePath, new R(), ignoreList);

                // CleanUp runs whether or not generation succeeded, but not when GenerateReport
                // throws, because control then jumps to the catch.
                repositoryManager.CleanUp();

                if (generatedSuccessfully)
                {
                    return fileName;
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "File report error");
            }
            return string.Empty;
        }

        private string WriteUniqueFilesReport(BaseScanEnvironmentOptions options, DateTime reportDate)
        {
            try
            {
                // ToList reads the deferred errors once, so the Any check and the CSV write see
                // the same items.
                List<ScanErrorEntity> filesWithErrorsDeffered = _statisticsAggregator.GetFileErrorsDeffered().ToList();
                if (filesWithErrorsDeffered.Any())
                {
                    _logger.Debug("Found unique errors. Building unique errors report");
                    var UniqueFilesReportFileName = $"{"UniqueFileErrors"}{reportDate.FormatAsFolderString()}{BaseEnvironmentScanCsvMapping.CSV_EXT}";

                    var outputFilePath = $@"{options.OutputFolderPath}{Path.DirectorySeparatorChar}{UniqueFilesReportFileName}";
                    WriteToCsv(filesWithErrorsDeffered, outputFilePath, new ScanErrorCsvMapping());
                    _logger.Debug("Success creating unique errors report");
                    return UniqueFilesReportFileName;
                }
                else
                {
                    _logger.Debug("Unique errors not found");
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error reading unique errors list");
            }
            return string.Empty;
        }

        /// <summary>
        /// Exceptions are logged here and not rethrown to the caller.
        /// </summary>
        private void WriteToCsv<T>(IEnumerable<T> reportData, string filePath, ClassMap mapping)
        {
            try
            {
                _logger.Debug("Writing {0}", filePath);
                // FileMode.Create replaces an existing file of the same name, for example from a
                // rerun that produces the same formatted timestamp.
                using var fs = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                // The using declarations dispose the CSV writer before the stream when the method
                // ends, which flushes buffered rows into the file before it closes. Invariant
                // culture keeps numbers and dates independent of the machine locale.
                using var writer = new CsvWriter((new StreamWriter(fs, Encoding.UTF8)), CultureInfo.InvariantCulture);

                // With no mapping, CsvHelper derives the columns from the record type's public
                // members.
                if (mapping != null)
                {
                    writer.Context.RegisterClassMap(mapping);
                }

                writer.WriteRecords(reportData);
                _logger.Debug("Successfully written to {0}", filePath);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Problem writing to {0}", filePath);
            }
        }

        private string PrepareSharePointLibraryReport(BaseScanEnvironmentOptions options, Configuration configuration, DateTime reportDate)
        {
            var SharePointLibraryReportFile = $"{"SharePointLibraryReport_"}{reportDate.FormatAsFolderString()}{BaseEnvironmentScanCsvMapping.CSV_EXT}";

            // This loads every SharePointUserLibraryReport object. An exception here is not caught
            // in this method; it reaches GenerateFileReport's handler, which then skips the HTML
            // summary.
            var repositoryManager = _dbAccessCreator.Create(configuration, typeof(SharePointUserLibraryReport), configuration.ApplicationName, true, false);
            var resultList = repositoryManager.GetObjects<SharePointUserLibraryReport>();
            _logger.Debug("Building SharePoint sites report");
            // This path uses Path.DirectorySeparatorChar, like the other reports.
            WriteToCsv(resultList, $"{options.OutputFolderPath}{Path.DirectorySeparatorChar}{SharePointLibraryReportFile}", new SharePointLibraryCsvMapping());
            _logger.Debug("Success sharepoint sites report");

            return SharePointLibraryReportFile;
        }
    }
}
