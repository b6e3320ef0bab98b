/*
 * Sorts the files of a Vault export by extension and gathers their results on a shared
 * ProcessedExportInfo. Zip archives are only queued in ArchiveFiles to be handled later. XML and
 * CSV files are downloaded through the common helper and parsed while the download is open;
 * ProcessFile then disposes each download. XML files become either error reports or item metadata.
 * CSV files become message counts, message label cache entries written in batches, drive counts or
 * drive errors. Mail .mbox entries inside archives are extracted on their own through
 * ExtractMailContentZipStream.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Extensions;
using MelveVia.Migrate.Migration.Core;
using ICSharpCode.SharpZipLib.Zip;
using NLog;
using System.Xml;
using System.Xml.Serialization;
using Google.Apis.Vault.v1.Data;
using CsvHelper.Configuration.Attributes;

namespace MelveVia.Migrate.Migration.Google.Vault;

using Export = global::Google.Apis.Vault.v1.Data.Export;

public partial class GoogleVaultExportFileProcessor : IGoogleVaultExportFileProcessor
{
    private static readonly Logger Logger = LogManager.GetLogger("GoogleVaultExportFileProcessor");
    /// <summary>
    /// Supplies downloading, extension checks, CSV mapping, label cleaning and cache writes; every
    /// parse path in this class goes through it.
    /// </summary>
    private readonly IGoogleVaultExportFileProcessorCommon _exportFileProcessorCommon;

    public GoogleVaultExportFileProcessor(IGoogleVaultExportFileProcessorCommon exportFileProcessorCommon)
    {
        // A null helper fails at construction rather than on the first file.
        _exportFileProcessorCommon =
            exportFileProcessorCommon ?? throw new ArgumentNullException(nameof(exportFileProcessorCommon));
    }

    /// <summary>
    /// Only .mbox entries are extracted. Any other entry is logged and gives null.
    /// </summary>
    public VaultEncryptedExportFile ExtractMailContentZipStream(
        ZipFile zipFile,
        ZipEntry entry,
        BackingFileOperation backingFileOperation)
    {
        ThrowIf.Argument.IsNull(zipFile);
        ThrowIf.Argument.IsNull(entry);

        VaultEncryptedExportFile result = null;
        if (entry.Name.EndsWith(".mbox", StringComparison.OrdinalIgnoreCase))
        {
            // The backing file operation is passed unchanged to the helper that builds the
            // extracted stream.
            result = _exportFileProcessorCommon.GetEncryptedExtractedZipStream(zipFile, entry, backingFileOperation);
        }
        else
        {
            Logger.Warn("Zip entry: {EntryName} is not a mbox file!", entry.Name);
        }

        return result;
    }

    public void ProcessFile(Export export, ProcessedExportInfo processedExportInfo, CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export);
        ThrowIf.Argument.IsNull(processedExportInfo);
        ThrowIf.Argument.IsNull(file);
        ThrowIf.Argument.IsEmpty(file.ObjectName);

        // The extension is lowercased so the switch and the wanted-extension check ignore case.
        var fileExtension = Path.GetExtension(file.ObjectName).ToLower();
        // Unwanted files are skipped before any download takes place.
        if (!_exportFileProcessorCommon.IsDesiredFileExtension(fileExtension))
        {
            Logger.Trace("Matter: {MatterId}, Export: {Id}. Ignoring unwanted file: {ObjectName}", export.MatterId,
                export.Id, file.ObjectName);
            return;
        }

        VaultEncryptedExportFile encryptedExportFile = null;
        try
        {
            // A wanted extension other than these three falls out of the switch and nothing is
            // done.
            switch (fileExtension)
            {
                case ".zip":
                    //We want to pick up and process the zip file at a later point in time.
                    processedExportInfo.ArchiveFiles.Add(new VaultArchiveFileModel { Export = export, File = file });
                    // Returning here skips the download, so archives leave nothing to dispose.
                    return;
                case ".xml":
                    // The download is assigned before the return, so the finally block below
                    // disposes it once parsing is done.
                    encryptedExportFile = ProcessedXmlFile(export, processedExportInfo, file);
                    return;
                case ".csv":
                    encryptedExportFile = ProcessCsvFile(export, processedExportInfo, file);
                    return;
            }
        }
        finally
        {
            // The parse methods hand the download back only so it can be disposed here; they never
            // dispose it themselves.
            encryptedExportFile?.Dispose();
        }
    }

    private void ProcessDriveCsvResults(ProcessedExportInfo processedExportInfo, List<DriveCSVResult> csvResults)
    {
        ThrowIf.Argument.IsNull(processedExportInfo, nameof(processedExportInfo));
        ThrowIf.Argument.IsNull(csvResults);
        // If the result list on the info object is null, the rows are dropped without an error.
        processedExportInfo.DriveCSVResults?.AddRange(csvResults);
    }

    private void ProcessDriveCsvErrors(ProcessedExportInfo processedExportInfo, List<DriveCSVError> csvErrors)
    {
        ThrowIf.Argument.IsNull(processedExportInfo);
        ThrowIf.Argument.IsNull(csvErrors);
        // Rows are appended, so errors from several drive error files accumulate.
        processedExportInfo.DriveErrors?.AddRange(csvErrors);
    }

    /// <summary>
    /// Returns true only after every Document element has been read and handed on. Any failure is
    /// logged and rethrown, so false never reaches a caller.
    /// </summary>
    private bool ParseXml(Stream stream)
    {
        ThrowIf.Argument.IsNull(stream);
        var result = false;
        try
        {
            Logger.Trace("Parsing XML");

            // The stream is rewound first because the download may leave it positioned at the end.
            stream.Seek(0, SeekOrigin.Begin);
            // The input is left open so the caller's dispose still owns the stream.
            var settings = new XmlReaderSettings { IgnoreWhitespace = true, CloseInput = false };
            using var xmlReader = XmlReader.Create(stream, settings);
            // Reads each element named Document from the stream in turn.
            var documentItems = xmlReader.ReadXml<Document>("Document");
            ProcessDocuments(documentItems);
            result = true;
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed parsing XML. {ErrorMEssage}", ex.Message);
            throw;
        }

        return result;
    }

    private Errors ParseErrorXml(Stream stream)
    {
        ThrowIf.Argument.IsNull(stream);

        try
        {
            Logger.Trace("Parsing Error XML");

            stream.Seek(0, SeekOrigin.Begin);
            var serializer = new XmlSerializer(typeof(Errors));
            // Elements that the Errors type does not map are routed to the handler below instead
            // of being ignored.
            serializer.UnknownElement += Serializer_UnknownElement;

            // The stream is not closed here; ProcessFile still disposes it.
            return (Errors)serializer.Deserialize(stream);
        }
        catch (Exception ex)
        {
            Logger.Warn(ex, "Failed parsing Error XML. {ErrorMessage}", ex.Message);
            throw;
        }
    }

    /// <summary>
    /// Unknown elements are kept under a name with a new GUID added, so repeated element names
    /// never clash as dictionary keys.
    /// </summary>
    private void Serializer_UnknownElement(object? sender, XmlElementEventArgs e)
    {
        ThrowIf.Argument.IsNull(e);
        try
        {
            // Only objects derived from ErrorsBase collect unknown elements; for any other object
            // being deserialized, the element is dropped.
            if (e.ObjectBeingDeserialized is ErrorsBase errorBase)
            {
                // The dictionary is created on the first unknown element of each object.
                errorBase.ElementsDictionary ??= new Dictionary<string, string>();

                var key = $"{e.Element.Name}_{Guid.NewGuid()}";
                errorBase.ElementsDictionary.Add(key, e.Element.InnerXml);
            }
        }
        catch (Exception ex)
        {
            // Failures are logged and swallowed, so one odd element does not stop the error file
            // from loading.
            Logger.Error(ex, "Error Deserialising Error XML Unknown Element. {LineNumber}", e.LineNumber);
        }
    }

    private VaultEncryptedExportFile ProcessedXmlFile(Export export, ProcessedExportInfo processedExportInfo,
        CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export);
        ThrowIf.Argument.IsNull(processedExportInfo);
        ThrowIf.Argument.IsNull(file);
        ThrowIf.Argument.IsEmpty(file.ObjectName);

        VaultEncryptedExportFile encryptedExportFile;
        // "errors.xml" goes to the error list; every other XML file is read as item metadata.
        if (file.ObjectName.EndsWith("errors.xml", StringComparison.OrdinalIgnoreCase))
        {
            encryptedExportFile = _exportFileProcessorCommon.DownloadVaultExportFile(export, file);
            // The parsed error list replaces any value set by an earlier errors file.
            processedExportInfo.MessageErrors = ParseErrorXml(encryptedExportFile.Stream);
        }
        else
        {
            encryptedExportFile = _exportFileProcessorCommon.DownloadVaultExportFile(export, file);
            // This replaces any earlier flag as well, including one set by a metadata CSV.
            processedExportInfo.HasItemMetaData = ParseXml(encryptedExportFile.Stream);
        }

        return encryptedExportFile;
    }

    private VaultEncryptedExportFile ProcessCsvFile(Export export, ProcessedExportInfo processedExportInfo,
        CloudStorageFile file)
    {
        ThrowIf.Argument.IsNull(export);
        ThrowIf.Argument.IsNull(processedExportInfo);
        ThrowIf.Argument.IsNull(file);
        ThrowIf.Argument.IsEmpty(file.ObjectName);

        // Every CSV is downloaded first, even one whose name matches none of the suffixes below.
        // Such a file is returned unparsed and only disposed.
        var encryptedExportFile = _exportFileProcessorCommon.DownloadVaultExportFile(export, file);
        // The checks run in order: "counts.csv" is tested before "count.csv", because the shorter
        // suffix would also match it.
        if (file.ObjectName.EndsWith("counts.csv", StringComparison.OrdinalIgnoreCase))
        {
            _exportFileProcessorCommon.CSVFileToObjects<MessageCSVResult>(encryptedExportFile.Stream, processedExportInfo,
                (info, csvResults) =>
                {
                    ThrowIf.Argument.IsNull(info, nameof(processedExportInfo));
                    ThrowIf.Argument.IsNull(csvResults);
                    // Rows are appended, so results from several count files accumulate.
                    info.MessageCSVResults?.AddRange(csvResults);
                });
        }
        else if (file.ObjectName.EndsWith("metadata.csv", StringComparison.OrdinalIgnoreCase))
        {
            _exportFileProcessorCommon.CSVFileToObjects<MessageCSVMetaData>(encryptedExportFile.Stream,
                processedExportInfo,
                (info, metadataItems) =>
                {
                    ThrowIf.Argument.IsNull(info, nameof(processedExportInfo));
                    ThrowIf.Argument.IsNull(metadataItems);

                    var hasItemMetaData = false;
                    //save the default export attributes
                    var defaultAttributes = new List<InternalObjectCache>();
                    
                    // Label cache entries are written in batches of 10000 to limit memory use. The
                    // leftover batch is written after the loop.
                    foreach (var metadata in metadataItems)
                    {
                        // Each row becomes a cache entry keyed by its message id in angle brackets
                        // followed by ":Labels", and it holds the cleaned label text.
                        defaultAttributes.Add(_exportFileProcessorCommon.CreateObjectCache(
                            $"{MessageIdHelper.WrapInAngleBrackets(metadata.Rfc822MessageId)}:Labels",
                            _exportFileProcessorCommon.CleanLabels(metadata.Labels)));

                        // Rows only accumulate until the list reaches the batch size.
                        if (defaultAttributes.Count != MetadataBatchSize)
                        {
                            continue;
                        }

                        _exportFileProcessorCommon.BulkInsertCachedObjects(defaultAttributes);
                        // Because the list is cleared after each insert, a row count that is an
                        // exact multiple of the batch size leaves it empty, and no extra insert
                        // runs after the loop.
                        defaultAttributes.Clear();
                        hasItemMetaData = true;
                    }

                    if (defaultAttributes.Count > 0)
                    {
                        _exportFileProcessorCommon.BulkInsertCachedObjects(defaultAttributes);
                        hasItemMetaData = true;
                    }

                    // Stays false when the sheet had no rows, and this overwrites any value set by
                    // an earlier file.
                    info.HasItemMetaData = hasItemMetaData;
                });
        }
        else if (file.ObjectName.EndsWith("count.csv", StringComparison.OrdinalIgnoreCase))
        {
            // Drive count rows are appended through ProcessDriveCsvResults using the helper's
            // default header and error settings.
            _exportFileProcessorCommon.CSVFileToObjects<DriveCSVResult>(encryptedExportFile.Stream,
                processedExportInfo,
                ProcessDriveCsvResults);
        }
        else if (file.ObjectName.EndsWith("error.csv", StringComparison.OrdinalIgnoreCase))
        {
            // Error sheets are read with a header row and in error mode; the other sheets use the
            // helper's defaults.
            _exportFileProcessorCommon.CSVFileToObjects<DriveCSVError>(encryptedExportFile.Stream,
                processedExportInfo,
                ProcessDriveCsvErrors,
                hasHeader: true,
                isError: true);
        }

        return encryptedExportFile;
    }

    private string GetTagValue(Tag[] tags, string tagName, bool clean)
    {
        // Tag names match ignoring case, and the first match wins. With no match the tag is null,
        // and so is the raw value. Array.Find throws if tags itself is null.
        var tag = Array.Find(tags, t => t.TagName.Equals(tagName, StringComparison.OrdinalIgnoreCase));
        // When clean is set, the value, which may be null, goes through the helper's label
        // cleaning.
        return clean ? _exportFileProcessorCommon.CleanLabels(tag?.TagValue) : tag?.TagValue;
    }
}
