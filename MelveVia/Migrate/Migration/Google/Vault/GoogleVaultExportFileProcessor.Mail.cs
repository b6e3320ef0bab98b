using System.Xml.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// The mail half of the Vault export file processor: an extracted mbox goes to the mail archive
/// exporter, and the item metadata of an export's XML file is cached as labels per message id; a
/// Drive file's metadata is cached under its file's name in the archive, where
/// GoogleVaultDocumentExporter looks for it.
/// </summary>
public partial class GoogleVaultExportFileProcessor
{
    private const string MailFolderName = "Migration";
    private const int MetadataBatchSize = 10000;

    public void ProcessMailContentZipStream(IUserStatistics userStatistics, IMailArchiveExporter mailArchiveExporter,
        ProcessedExportInfo exportInfo, VaultEncryptedExportFile encryptedExportFile, bool isChat)
    {
        ThrowIf.Argument.IsNull(mailArchiveExporter);
        ThrowIf.Argument.IsNull(exportInfo);
        ThrowIf.Argument.IsNull(encryptedExportFile);

        if (encryptedExportFile.Stream == null)
        {
            Logger.Warn("No stream to process for {Name}", encryptedExportFile.Name);
            return;
        }

        userStatistics?.UpdateStatus($"Processing {MessageIdHelper.GetMessageTypeName(isChat)} of {encryptedExportFile.Name}");
        encryptedExportFile.Stream.Seek(0, SeekOrigin.Begin);
        // Labels cached from the export's metadata give the folders, so the archive is read with them
        // only when the metadata was found.
        mailArchiveExporter.ProcessStream(encryptedExportFile.Stream, encryptedExportFile.Name, MailFolderName,
            exportInfo.HasItemMetaData, isChat);
    }

    private void ProcessDocuments(IEnumerable<Document> documents)
    {
        var cached = new List<InternalObjectCache>();
        foreach (var document in documents)
        {
            var tags = document?.Tags ?? Array.Empty<Tag>();
            var messageId = GetTagValue(tags, "Rfc822MessageId", false);
            var file = document?.Files?.FirstOrDefault()?.ExternalFile;
            if (!string.IsNullOrEmpty(messageId))
            {
                cached.Add(_exportFileProcessorCommon.CreateObjectCache($"{MessageIdHelper.WrapInAngleBrackets(messageId)}:Labels",
                    GetTagValue(tags, "Labels", true)));
            }
            else if (!string.IsNullOrEmpty(file?.FileName))
            {
                cached.Add(_exportFileProcessorCommon.CreateObjectCache(file.FileName, new VaultDriveMetadata
                {
                    DocId = document.DocID, Hash = file.Hash, Title = GetTagValue(tags, "#Title", false),
                    Author = GetTagValue(tags, "#Author", false), Collaborators = GetTagValue(tags, "Collaborators", false),
                    Viewers = GetTagValue(tags, "Viewers", false), DateCreated = GetTagValue(tags, "#DateCreated", false),
                    DateModified = GetTagValue(tags, "#DateModified", false), Labels = GetTagValue(tags, "Labels", true),
                }.ToString()));
            }

            if (cached.Count == MetadataBatchSize)
            {
                _exportFileProcessorCommon.BulkInsertCachedObjects(cached);
                cached.Clear();
            }
        }

        if (cached.Count > 0)
        {
            _exportFileProcessorCommon.BulkInsertCachedObjects(cached);
        }
    }
}

/// <summary>
/// A document of a Vault export's XML metadata, with its tags.
/// </summary>
[XmlRoot(ElementName = "Document")]
public class Document
{
    [XmlAttribute]
    public string DocID { get; set; }

    [XmlArray("Tags")]
    [XmlArrayItem("Tag")]
    public Tag[] Tags { get; set; }

    /// <summary>A Drive document's file in the export's archive.</summary>
    [XmlArray("Files")]
    [XmlArrayItem("File")]
    public DocumentFile[] Files { get; set; }
}

public class DocumentFile
{
    public ExternalFile ExternalFile { get; set; }
}

public class ExternalFile
{
    [XmlAttribute]
    public string FileName { get; set; }

    [XmlAttribute]
    public string Hash { get; set; }
}
