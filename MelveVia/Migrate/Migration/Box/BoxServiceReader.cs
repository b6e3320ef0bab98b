/*
 * Reads Box data on behalf of one user. It resolves that user's Box id from their login email,
 * then fetches folder and file metadata, pages through folder contents and opens download streams.
 * SetUp or SetUserEmail must run before any other call, because every request passes the resolved
 * _userBoxId as the acting user. Each request goes through _retryExecuter, and the JSON is
 * deserialized with Newtonsoft.Json; folder responses use BoxReadJsonConverter. BoxException
 * failures from folder calls, and any failure from file calls, are logged as warnings and rethrown
 * unchanged.
 */
namespace MelveVia.Migrate.Migration.Box;
using MelveVia.Migrate.Migration.Core;
using Models;
using Interface;
using Newtonsoft.Json;
using System.Collections.Generic;
using System;
using System.IO;
using System.Linq;
using System.Collections.Specialized;
using NLog;
using MelveVia.Migrate.Common;
using Exceptions;

public class BoxServiceReader : BoxServiceBase, IBoxServiceReader
{
    private string _userEmail;
    /// <summary>
    /// Maps each Box login to its Box user id, ignoring case, as filled by the last SetUp.
    /// </summary>
    private Dictionary<string, string> data = new Dictionary<string, string>();

    public BoxServiceReader(
        Configuration configuration,
        string userId,
        string userEmail,
        string adminEmail,
        bool isTestConnection = false,
        int platformConnectionId = 0) : base(configuration, userId, adminEmail, isTestConnection, platformConnectionId)
    {
        _userEmail = userEmail;
    }

    private static readonly Logger _logger = LogManager.GetLogger("BoxServiceReader");

    public override void SetUp()
    {
        string email = _userEmail;
        var result = GetUsers(1000, email);
        if (result.IsNullOrEmpty())
        {
            _logger.Warn("Setup: Users collection Not Found.");
            throw new BoxException("Setup: Users collection Not Found.");
        }
        // ToDictionary throws ArgumentException if two users share a login that differs only in
        // case, so duplicate logins stop SetUp.
        data = result.ToDictionary(x => x.Login, x => x.Id, StringComparer.OrdinalIgnoreCase);
        // If the email is not among the returned logins, _userBoxId keeps its earlier value, and
        // the check below decides the outcome.
        if (data.TryGetValue(email, out string userboxid))
        {
            _userBoxId = userboxid;
            _logger.Debug("BOXSetup: User {UserBoxId} for email {Email}", _userBoxId, email);
        }

        if (string.IsNullOrEmpty(_userBoxId))
            throw new BoxException("Setup: User Not Found.");
    }

    public void SetUserEmail(string email)
    {
        // Cleared first so that a failed lookup for the new email ends in the Not Found exception
        // instead of silently keeping the previous user's id.
        _userBoxId = null;
        _userEmail = email;
        SetUp();
    }

    public Stream GetBoxStream(InternalDocument document,
            long from, long to, string tempFile, int retryCount = 0)
    {
        // Files with a known size from 1 byte up to just under 10485760 bytes (10 MiB) are given
        // no temp file path. A size of 0, or of 10 MiB and more, keeps the caller's tempFile. For
        // example, a 5,000,000-byte file downloads with tempFile null, and a 20,000,000-byte file
        // downloads with it.
        if (document.FileSize > 0 && document.FileSize < 10485760)
            tempFile = null;

        // The from and to values pass through unchanged as the byte range, together with the
        // resolved user id.
        return _retryExecuter.Execute(
            () => _request.GetBoxFileStream(document, from, to, tempFile, _userBoxId),
            MEHOTD_DOWNLOAD_STREAM);
    }

    /// <summary>
    ///   Get a folder information 
    /// </summary>
    /// <param name="folderId">The ID of the folder whose information is to be retrieved. (required)</param>
    public BoxFolder GetFolderInformationFull(string folderId)
    {
        // Asks Box for every field key of BoxFolder, joined with commas, so the response is not
        // limited to the default field set.
        var parameters = new NameValueCollection
        {
            { BoxRequestKeys.Fields, ObjectExtensions.ToQueryKeys(new BoxFolder(), ",") }
        };
        return GetFolderInformation(folderId, parameters);
    }

    public BoxFolder GetFolderInformation(string folderId, NameValueCollection parameters = null)
    {
        try
        {
            // Without parameters the plain folder endpoint is used. With parameters, they are
            // added as query values and no paging is sent.
            var endpoint = parameters is null ?
                            BoxEndPoints.FoldersEndpointString(folderId) :
                            BoxEndPoints.FoldersEndpointString(folderId, parameters, null);
            var response = _retryExecuter.Execute(
                () => _request.Request(endpoint, null, RequestMethod.Get, _userBoxId),
                "Get Box API Folder with ID");
            return JsonConvert.DeserializeObject<BoxFolder>(response, new JsonSerializerSettings
            {
                Converters = new List<JsonConverter> { new BoxReadJsonConverter() }
            });
        }
        catch (BoxException ex)
        {
            _logger.Warn(ex, "GetFolderInformation: Error while getting folder information: {Message}", ex.Message);
            throw;
        }
    }

    public BoxFile GetFileInformation(string fileId, NameValueCollection parameters = null)
    {
        try
        {
            var endpoint = parameters is null ?
                        BoxEndPoints.FileEndpointString(fileId) :
                        BoxEndPoints.FileEndpointString(fileId, parameters, null);
            var response = _retryExecuter.Execute(
                () => _request.Request(endpoint, null, RequestMethod.Get, _userBoxId), "Get Box API File Information");
            // Unlike the folder calls, this one deserializes without BoxReadJsonConverter.
            return JsonConvert.DeserializeObject<BoxFile>(response);
        }
        catch (Exception ex)
        {
            _logger.Warn(ex, "GetFileInformation: Error while getting file information: {Message}", ex.Message);
            throw;
        }
    }

    /// <inheritdoc />
    public List<BoxItem> ListFolder(string folderId)
    {        
        var offset = 0;
        // Page size. Each pass of the loop requests the next window, starting at offset.
        var limit = 1000;
        BoxFolder folder;
        var parameters = new NameValueCollection
        {
            { BoxRequestKeys.Fields, ObjectExtensions.ToQueryKeys(new BoxFolder(), ",") }
        };
        List<BoxItem> listItems = new List<BoxItem>();
        try
        {                       
            var itemsObtained = 0;
            do
            {
                var endpoint = BoxEndPoints.FoldersEndpointString(
                    folderId, 
                    parameters,
                    new BoxPaging { Limit =  limit, Offset = offset });

                _logger.Debug("ListFolder: Endpoint to list folder contents: {Endpoint}", endpoint);
                
                
                var response = _retryExecuter.Execute(
                    () => _request.Request(endpoint, null, RequestMethod.Get, _userBoxId), "List Folder Contents");
                
                folder = JsonConvert.DeserializeObject<BoxFolder>(response, new JsonSerializerSettings
                {
                    Converters = new List<JsonConverter> { new BoxReadJsonConverter() }
                });

                // A missing item collection ends paging and returns whatever earlier pages
                // collected, without raising.
                if (folder?.ItemCollection?.Entries is null)
                {
                    _logger.Debug("ListFolder: Unable to obtain folder information. Request ended.");
                    break;
                }

                var folderItems = folder.ItemCollection.Entries;
                // The loop repeats only while a page comes back full. With 2,500 items, offset 0
                // returns 1000, offset 1000 returns 1000, offset 2000 returns 500, and the loop
                // stops. With exactly 2,000 items, a third request returns 0 entries and ends it.
                itemsObtained = folderItems.Count;
                listItems.AddRange(folderItems);

                offset += limit;
            } while (itemsObtained == limit); // this will happen if this page is full of documents and there are more items in box

            return listItems;
        }
        catch (BoxException ex)
        {
            _logger.Warn(ex, "ListFolder: Error while listing folder: {Message}", ex.Message);
            throw;
        }        
    }
}
