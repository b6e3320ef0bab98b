/*
 * Declares the contract for low-level Dropbox HTTP access. It covers reading a document's content
 * as a stream between two byte offsets, pulling that content in chunks into a resettable hashing
 * stream, and sending requests on behalf of a team member with an optional admin member id.
 */
using System;
using System.Net;
using System.Security.Cryptography;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using NLog;

namespace MelveVia.Migrate.Migration.Dropbox
{
    public interface IDropboxRequest
    {
        System.IO.Stream GetDropboxFileStream(InternalDocument document, string resourceUrl, long from, long to, string payLoad, string userTeamMemberId, string tempFile, string adminMemberId = null);
        System.IO.Stream GetDropboxFileStreamChunk(IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory, InternalDocument document, IRetryExecuter retryExecuter, int chunkSize, HashedResettableCryptoStreamWrapper hashedStream, Uri uri, WebHeaderCollection headers);
        void DownloadChunk(IHttpWebRequestWrapper httpWebRequestWrapper, HashedResettableCryptoStreamWrapper hashedStream);
        string PostRequest(string resourceUrl, string payLoad, string memberId, DropboxRequest.RequestMethod requestMethod, string adminMemberId = null, string pathRoot = null);
        /// <summary>
        /// Does the same chunked read as the other overload, but without a caller-supplied request
        /// factory or retry executer.
        /// </summary>
        System.IO.Stream GetDropboxFileStreamChunk(InternalDocument document, int chunkSize, HashedResettableCryptoStreamWrapper hashedStream, Uri uri, WebHeaderCollection headers);
    }
}
