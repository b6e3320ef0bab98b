using System.Xml.Serialization;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.EmailArchive;

namespace MelveVia.Migrate.Migration.Google.Vault;

/// <summary>
/// The mail half of the Vault export file processor: an extracted mbox goes to the mail archive
/// exporter, and the item metadata of an export's XML file is cached as labels per message id.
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
            if (string.IsNullOrEmpty(messageId))
            {
                continue;
            }

            cached.Add(_exportFileProcessorCommon.CreateObjectCache($"{MessageIdHelper.WrapInAngleBrackets(messageId)}:Labels",
                GetTagValue(tags, "Labels", true)));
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
}
