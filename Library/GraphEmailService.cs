/*
 * Reads Outlook mail for a user through the Microsoft Graph SDK: one message by id, every message
 * in one folder, every message in the whole mailbox, or the raw MIME content of a message. The two
 * listing methods request a first page of up to 1000 messages, with optional filter, select,
 * expand and order, and hand that response to the SDK's PageIterator. The iterator follows the
 * later pages and wraps each item in MsGraphMessage before passing it to the caller's callback.
 * All four requests attach a retry option labelled with the calling method. The MIME method unzips
 * gzip content and keeps the result as bytes, a temp file path or the caller's stream, depending
 * on size.
 */
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using MelveVia.Migrate.Migration.Microsoft.Models;
using MelveVia.Migrate.Migration.Microsoft.Models.Args;
using MelveVia.Migrate.Migration.Microsoft.Models.Email;
using MelveVia.Migrate.Migration.Microsoft.Service;
using Microsoft.Graph;
using Microsoft.Graph.Models;
using Microsoft.Kiota.Abstractions;
using MoreLinq;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;


/// <summary>
/// Every request is built from GraphService.Application, which the base class supplies from the
/// resolver and GraphService passed in here.
/// </summary>
internal sealed class GraphEmailService(IGraphConfigurationResolver configurationResolver, GraphService graphService) : GraphBaseService(configurationResolver, graphService), IEmailService
{
    #region Methods

    /// <summary>
    /// Applies select only when it has at least one entry, so null and an empty array both return
    /// Graph's default property set.
    /// </summary>
    public async Task<MsGraphMessage> GetMessage(
        string userId,
        string messageId,
        RequestHeaders? headers = null,
        string[]? select = null)
    {
        var graphMsg = await GraphService.Application.Users[userId].Messages[messageId]
        .GetAsync(requestConfiguration =>
        {
            // Asks Graph to return message bodies as plain text instead of HTML.
            requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
            if (select is not null && select.Length > 0)
            {
                requestConfiguration.QueryParameters.Select = select;
            }

            if (headers != null)
            {
                requestConfiguration.Headers.AddAll(headers);
            }

            // The retry context names this method plus the user and message ids, so a retried call
            // can be told apart from other GetMessage calls.
            requestConfiguration.Options = [
                GraphService.RetryHandlerOption(
                    context: $"{nameof(GraphEmailService)}::{nameof(GetMessage)}("+userId+","+messageId+")")
            ];
        });
        return new MsGraphMessage(graphMsg);
    }

    /// <summary>
    /// Each message is passed to args.OnMessageReceived together with args.UserStatistics and
    /// args.Folder, which go through unchanged.
    /// </summary>
    public async Task GetMailFolderMessagesAsync(
        GetMailFolderMessagesArgs args)
    {
        var messageCollectionResponse = await GraphService.Application.Users[args.UserId].MailFolders[args.FolderId].Messages
            .GetAsync(requestConfiguration =>
            {
                requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                // Adds a second Prefer value alongside the text-body preference rather than
                // replacing it.
                requestConfiguration.Headers.Add("Prefer", "MsgPlain");
                requestConfiguration.Options = [
                    GraphService.RetryHandlerOption(
                    context: $"{nameof(GraphEmailService)}::{nameof(GetMailFolderMessagesAsync)}"
                    )
                 ];

                // This sets only the page size; messages beyond the first 1000 are fetched later
                // by the PageIterator.
                requestConfiguration.QueryParameters.Top = 1000;


                if (!String.IsNullOrEmpty(args.Filter))
                {
                    requestConfiguration.QueryParameters.Filter = args.Filter;
                }

                if (args.ExpandQuery is not null && args.ExpandQuery.Length > 0)
                {
                    requestConfiguration.QueryParameters.Expand = args.ExpandQuery;
                }

                if (args.Select is not null && args.Select.Length > 0)
                {
                    requestConfiguration.QueryParameters.Select = args.Select;
                }

                if (args.OrderBy is not null && args.OrderBy.Length > 0)
                {
                    requestConfiguration.QueryParameters.Orderby = args.OrderBy;
                }
            }, args.CancellationToken);

        // The callback always returns true, so iteration goes on until the last page or until the
        // token is cancelled.
        await PageIterator<Message, MessageCollectionResponse>
            .CreatePageIterator(GraphService.Application, messageCollectionResponse, message =>
            {
                MsGraphMessage graphMsg = new( message );
                args.OnMessageReceived(graphMsg, args.UserStatistics, args.Folder);
                return true;
            })
            .IterateAsync(args.CancellationToken);
    }

    /// <summary>
    /// Works like the folder version over the whole mailbox, without expand or order-by; an empty
    /// or null filter sends no filter.
    /// </summary>
    public async Task GetMailboxMessagesAsync(
        string userId,
        string filter,
        string[]? select,
        Action<MsGraphMessage> onMessageArrive,
        CancellationToken cancellationToken)
    {
        var messageCollectionResponse = await GraphService.Application.Users[userId].Messages.GetAsync(requestConfiguration =>
            {
                requestConfiguration.Headers.Add("Prefer", "outlook.body-content-type=\"text\"");
                requestConfiguration.Headers.Add("Prefer", "MsgPlain");
                requestConfiguration.Options = [
                    GraphService.RetryHandlerOption(
                    context: $"{nameof(GraphEmailService)}::{nameof(GetMailboxMessagesAsync)}"
                    )
                ];

                requestConfiguration.QueryParameters.Top = 1000;

                if (!String.IsNullOrEmpty(filter))
                {
                    requestConfiguration.QueryParameters.Filter = filter;
                }

                if (select is not null && select.Length > 0)
                {
                    requestConfiguration.QueryParameters.Select = select;
                }

            }, cancellationToken);

        await PageIterator<Message, MessageCollectionResponse>
            .CreatePageIterator(GraphService.Application, messageCollectionResponse, msg =>
            {
                MsGraphMessage graphMsg = new( msg );
                onMessageArrive(graphMsg);
                return true;
            })
            .IterateAsync(cancellationToken);
    }

    /// <summary>
    /// Decompresses the downloaded content into the caller's stream, which must be seekable because
    /// its Position and Length are used. The method never writes to mimeContentTempFile: it either
    /// deletes that file or returns its path. On return exactly one of MimeContentBytes, MimeStream
    /// and MimeTempFilePath is set.
    /// </summary>
    public async Task<MsGraphMessage> GetMessageMimeContent(MsGraphMessage graphMsg, Stream stream, string userId, string? mimeContentTempFile = null, RequestHeaders? headers = null)
    {
        using var contentStreamResponse = await GraphService.Application.Users[userId].Messages[graphMsg.Id]
        .Content
        .GetAsync(requestConfiguration =>
        {
            if (headers != null)
            {
                // Unlike GetMessage, no text-body Prefer header is added here, so only the
                // caller's headers go with the content request.
                headers.ForEach(h => requestConfiguration.Headers.Add(h.Key, h.Value));
            }

            requestConfiguration.Options = [
                GraphService.RetryHandlerOption(
                    context: $"{nameof(GraphEmailService)}::{nameof(GetMessageMimeContent)}(" + userId + "," + graphMsg.Id)
            ];
        });

        // Use a temporary read buffer
        var buffer = new byte[81920];
        var firstReadBytes = new byte[2];

        //read first 2 bytes to determine if the stream is gzip compressed
        int bytesRead = await contentStreamResponse.ReadAsync(firstReadBytes, 0, 2);

        // 0x1f 0x8b is the gzip signature; a body shorter than two bytes is treated as
        // uncompressed.
        bool deGZip = bytesRead >= 2 && firstReadBytes[0] == 0x1f && firstReadBytes[1] == 0x8b;
        if (deGZip)
        {
            // The whole compressed body is buffered in memory before decompression, starting with
            // the two bytes already read.
            using var compressedStream = new MemoryStream();
            //as we've read the first 2 bytes we have to write them to the stream
            compressedStream.Write(firstReadBytes, 0, bytesRead);

            while ((bytesRead = await contentStreamResponse.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                compressedStream.Write(buffer, 0, bytesRead);
            }

            //reset the position to the beginning
            compressedStream.Position = 0;

            using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                await gzipStream.CopyToAsync(stream);
        }
        else
        {
            //write the first 2 bytes in order to not lose some information
            await stream.WriteAsync(firstReadBytes, 0, bytesRead);

            // Copies the rest of the uncompressed body after the two peeked bytes, so the caller's
            // stream gets the content byte for byte.
            while ((bytesRead = await contentStreamResponse.ReadAsync(buffer, 0, buffer.Length)) > 0)
            {
                await stream.WriteAsync(buffer, 0, bytesRead);
            }
        }

        // Rewinds so that both the size check and the read below start at the first byte.
        stream.Position = 0;

        // determine whether to keep in memory or use temp file
        const int MaxInMemoryBytes = 20 * 1024 * 1024; // 20 MB threshold

        byte[]? mimeBytes = null;
        Stream? mimeStreamCopy = null;
        string? tempFilePath = null;

        // The threshold is 20,971,520 bytes. For example, a 5 MB message is returned as bytes,
        // while a 30 MB message is returned as a file path or as the open stream.
        if (stream.Length <= MaxInMemoryBytes)
        {
            // small enough: keep as byte[]
            mimeBytes = new byte[stream.Length];
            // A single read fills the array sized to the stream length; the returned count is
            // discarded.
            _ = await stream.ReadAsync(mimeBytes, 0, mimeBytes.Length);

            // ensure original source stream is disposed/closed
            stream.Dispose();

            // the temp file is not needed when the content is kept in memory
            if (!String.IsNullOrEmpty(mimeContentTempFile))
            {
                // Delete errors are swallowed, so a locked or already missing file does not fail
                // the call.
                try
                {
                    File.Delete(mimeContentTempFile);
                }
                catch
                {
                }
            }
        }
        else
        {
            // large: prefer persisted temp file when caller provides a filepath
            if (!String.IsNullOrEmpty(mimeContentTempFile))
            {
                // Close/dispose our stream (we keep only the file path)
                stream.Flush();
                // After disposal, the stream can no longer be used by the caller; only the path is
                // returned.
                stream.Dispose();

                // Large content with no path given is returned as the caller's stream, still open
                // at position zero, so whoever consumes MimeStream owns it.
                tempFilePath = mimeContentTempFile;
            }
            else
                // caller didn't provide a filepath: keep the stream in memory
                mimeStreamCopy = stream;
        }

        // create message and attach MIME content
        return new MsGraphMessage(graphMsg.Message)
        {
            MimeContentBytes = mimeBytes,
            MimeStream = mimeStreamCopy,
            MimeTempFilePath = tempFilePath
        };
    }

    #endregion

}
