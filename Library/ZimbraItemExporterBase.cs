/*
 * Shared base for the item exporters, holding the item, its folder and the REST client, with three
 * download helpers. DownloadBytes and DownloadText fetch the item from a URL under the folder's
 * base path, optionally narrowed to one part. DownloadMimePart builds its URL from the configured
 * server's service address instead. Each helper turns a null result, or for text an empty one,
 * into a ZimbraExporterException, logs any failure with the message id and rethrows it.
 */
using System;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Zimbra;
using NLog;
using System.Xml.Linq;

internal class ZimbraItemExporterBase : ItemExporterBase
{
	protected ZimbraItem Item;
	protected ZimbraFolder Folder;
	protected ZimbraRestClient Client;
	protected XNamespace XmlNamespace = ResourceStrings.aqt(844185836);

	public ZimbraItemExporterBase(Configuration configuration, ZimbraItem item, UserConfiguration user, ZimbraFolder zimbrafolder, ZimbraRestClient client) : base(configuration, user.ImportName)
	{
		this.Item = item;
		this._user = user;
		this._userId = this._user.ImportName;
		this.Folder = zimbrafolder;
		this.Client = client;
	}

	private static Logger Logger = LogManager.GetLogger(ResourceStrings.aqt(844185627));

	protected byte[] DownloadBytes(string portBeingExported)
	{
		byte[] bytes = null;
		byte[] result;
		try
		{
			// The URL is BasePath, a fixed segment and the item Id. A non-empty part argument adds
			// a fixed marker and the part.
			string itemUrl = this.Folder.BasePath + ResourceStrings.aqt(844185650) + this.Item.Id;
			if (!string.IsNullOrEmpty(portBeingExported))
			{
				itemUrl = itemUrl + ResourceStrings.aqt(844185639) + portBeingExported;
			}
			ZimbraItemExporterBase.Logger.Debug(ResourceStrings.aqt(844185643), this._messageId, itemUrl);
			bytes = this.Client.GetBytes(itemUrl);
			if (bytes == null)
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.aqt(844186011), itemUrl));
			}
			result = bytes;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.Logger.Warn(ResourceStrings.aqt(844186029), this._messageId, ex.Message);
			throw;
		}

		return result;
	}

	protected string DownloadText(string portBeingExported)
	{
		string content = null;
		string result;
		try
		{
			string itemUrl = this.Folder.BasePath + ResourceStrings.aqt(844185650) + this.Item.Id;
			if (!string.IsNullOrEmpty(portBeingExported))
			{
				itemUrl = itemUrl + ResourceStrings.aqt(844185639) + portBeingExported;
			}
			ZimbraItemExporterBase.Logger.Debug(ResourceStrings.aqt(844185643), this._messageId, itemUrl);
			content = this.Client.GetText(itemUrl);
			// Only for one particular part value is the text cleaned of characters invalid in XML;
			// other parts are returned as received.
			if (ResourceStrings.aqt(844192757).Equals(portBeingExported))
			{
				if (!string.IsNullOrEmpty(content))
				{
					content = StringUtil.RemoveInvalidXmlChars(content);
				}
			}
			// As a result, a successful call never returns null or empty text.
			if (string.IsNullOrEmpty(content))
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.aqt(844186011), itemUrl));
			}
			result = content;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.Logger.Warn(ResourceStrings.aqt(844186029), this._messageId, ex.Message);
			throw;
		}

		return result;
	}

	protected byte[] DownloadMimePart(int portBeingExported)
	{
		byte[] bytes = null;
		byte[] result;
		try
		{
			// Independent of Folder.BasePath: the format combines the service URL, the item Id and
			// the part number.
			string path = string.Format(ResourceStrings.aqt(844185857), ZimbraRestClient.BuildServiceUrl(this._configuration, this._configuration.ZimbraServerAddress), this.Item.Id, portBeingExported);
			ZimbraItemExporterBase.Logger.Debug(ResourceStrings.aqt(844185936), this._messageId, path);
			bytes = this.Client.GetBytes(path);
			if (bytes == null)
			{
				throw new ZimbraExporterException(string.Format(ResourceStrings.aqt(844186240), path));
			}
			result = bytes;
		}
		catch (Exception ex)
		{
			ZimbraItemExporterBase.Logger.Warn(ResourceStrings.aqt(844186029), this._messageId, ex.Message);
			throw;
		}

		return result;
	}
}
