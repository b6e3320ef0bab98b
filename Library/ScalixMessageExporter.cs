/*
 * Exports one mail item from a server over HTTP. It validates five attributes of an export
 * response into protected fields, then finds the item's URI in a folder listing and downloads its
 * content. ParseExportInfo reads responseXml, which must be set before it is called. DownloadItem
 * calls GetFolderListing and then FindItemUri, making two authenticated GET requests per call. A
 * missing attribute, an unknown item or an empty response ends in a ScalixExporterException.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Scalix;
using MelveVia.Migrate.Common;
using System;
using NLog;
using System.Xml;

internal class ScalixMessageExporter : ItemExporterBase
{
    protected string responseXml;
    protected string itemIdentifier;
    protected string folderUri;
    protected string ownerAddress;
    protected string itemReference;
    protected string contentToken;
    protected WebRequestHelper requestHelper;

    public ScalixMessageExporter(Configuration configuration, WebRequestHelper helper, string messageId)
      : base(configuration, messageId)
    {
        requestHelper = helper;
    }

    private static Logger log = LogManager.GetLogger(StringTable.GetString(1591308555));

    /// <summary>
    /// Reads a single node, so the expected element must be the first node the reader returns. All
    /// five attributes are read before any is checked, and the first empty one throws.
    /// </summary>
    protected void ParseExportInfo()
    {
        var reader = StringUtil.GetReader(responseXml);
        reader.Read();
        if (!reader.Name.Equals(StringTable.GetString(1591308640)))
            throw new ScalixExporterException(StringTable.GetString(1591308631));

        itemIdentifier = reader.GetAttribute(StringTable.GetString(1591308472));
        folderUri = reader.GetAttribute(StringTable.GetString(1591310255));
        ownerAddress = reader.GetAttribute(StringTable.GetString(1591308457));
        itemReference = reader.GetAttribute(StringTable.GetString(1591308444));
        contentToken = reader.GetAttribute(StringTable.GetString(1591308431));
        if (string.IsNullOrEmpty(itemIdentifier))
            throw new ScalixExporterException(StringTable.GetString(1591308530));

        // Logged as soon as it is known to be present, before the other checks, so it reaches the
        // log even when a later attribute is missing.
        log.Debug<string>(StringTable.GetString(1591308509), itemIdentifier);

        if (string.IsNullOrEmpty(folderUri))
            throw new ScalixExporterException(StringTable.GetString(1591308330));

        if (string.IsNullOrEmpty(ownerAddress))
            throw new ScalixExporterException(StringTable.GetString(1591308405));

        if (string.IsNullOrEmpty(itemReference))
            throw new ScalixExporterException(StringTable.GetString(1591308380));

        if (string.IsNullOrEmpty(contentToken))
            throw new ScalixExporterException(StringTable.GetString(1591312291));
    }

    /// <summary>
    /// Adds a fixed suffix to _messageId only when it is not already there, so the suffix is not
    /// doubled, then appends a further fixed string.
    /// </summary>
    private string GetFolderListing()
    {
        string message;
        if (!_messageId.EndsWith(StringTable.GetString(1591312266)))
            message = _messageId + StringTable.GetString(1591312266);
        else
            message = _messageId;

        message += StringTable.GetString(1591312370);
        if (log.IsDebugEnabled)
            log.Debug(StringTable.GetString(1591312352), new object[]
            {
                _messageId,
                message
            });

        // Authenticates with a user name built from the configuration and the exporter's user,
        // plus the configured password. An empty body is treated as failure.
        var listing = requestHelper.MakeGetRequest(message, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(_configuration, _user), _configuration.ScalixPassword, true, 0, null);
        if (string.IsNullOrEmpty(listing))
            throw new ScalixExporterException(StringTable.GetString(1591312130));

        return listing;
    }

    /// <summary>
    /// Returns the chosen attribute of the first matching element, or null. MoveToContent stops on
    /// the root element and the first Read moves past it, so the root itself is never tested.
    /// </summary>
    private string FindItemUri(string xml, string id)
    {
        XmlReader xmlReader = StringUtil.GetReader(xml);
        xmlReader.MoveToContent();
        while (xmlReader.Read())
        {
            if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name.Equals(StringTable.GetString(1591312199)))
            {
                string itemId = xmlReader.GetAttribute(StringTable.GetString(1591312202));
                if (!string.IsNullOrEmpty(itemId) && itemId.Equals(id))
                    return xmlReader.GetAttribute(StringTable.GetString(1591308472));
            }
        }
        return null;
    }

    protected string DownloadItem(string id)
    {
        // The listing is fetched again on every call. A null from FindItemUri surfaces as an
        // exception here, not as a failed request.
        string itemUri = FindItemUri(GetFolderListing(), id);
        if (string.IsNullOrEmpty(itemUri))
            throw new ScalixExporterException(StringTable.GetString(1591312051));

        string itemContent = null;
        if (log.IsDebugEnabled)
            log.Debug(StringTable.GetString(1591312013), _messageId, itemUri);

        itemContent = requestHelper.MakeGetRequest(itemUri, StringTable.GetString(1591312159), ScalixUserExporter.BuildApiUsername(_configuration, _user), _configuration.ScalixPassword, true, 0, null);
        if (string.IsNullOrEmpty(itemContent))
            throw new ScalixExporterException(StringTable.GetString(1591311935));

        return itemContent;
    }
}
