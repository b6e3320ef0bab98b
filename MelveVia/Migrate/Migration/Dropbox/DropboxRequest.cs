/*
 * Downloads Dropbox file content and turns Dropbox HTTP failures into the migration's exception
 * types. GetDropboxFileStream sends one ranged POST and hands the response to WebRequestHelper,
 * which writes it to a temp file. The GetDropboxFileStreamChunk overloads instead split the file
 * into ranged requests and append each response to a HashedResettableCryptoStreamWrapper. They
 * then rewind that stream and compare its source hash with the document's stored hash. Every
 * request carries a bearer token from GetToken. Failures go through
 * WebRequestHelper.HandleException, which decides whether to rethrow them or wrap them in
 * NonRetryableException; _convertToMigrateException supplies the inner exception from Dropbox's
 * JSON error body.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Dropbox.Interfaces;
using MelveVia.Migrate.Migration.Dropbox.Models.V2;
using MelveVia.Migrate.Migration.Dropbox.Services;
using Newtonsoft.Json;
using NLog;
using System.Net;
using System.Net.Http;
using System.Text;

namespace MelveVia.Migrate.Migration.Dropbox
{
    public partial class DropboxRequest : DropboxService, IDropboxRequest
    {
	    /// <summary>
	    /// Trace calls check IsTraceEnabled first, so their format arguments are only built when
	    /// tracing is on.
	    /// </summary>
	    private static readonly Logger Logger = LogManager.GetLogger("DropboxRequest");

	    /// <summary>
	    /// POST's ToString text, "POST", is what GetDropboxFileStream sets as its HTTP method.
	    /// </summary>
	    public enum RequestMethod
	    {
		    PUT,
		    POST,
		    NONE
	    }

	    private readonly Configuration _configuration;
	    private readonly WebRequestHelper _requestHelper;
        /// <summary>
        /// Passed as the allowedHeaders argument to the request-wrapper factory in the obsolete
        /// chunk path. It is a public static mutable list, so any change to it affects every
        /// instance.
        /// </summary>
        public static List<String> AllowedHeaders = new List<string>()
        {
            "Dropbox-API-Path-Role",
            "Dropbox-API-Select-Admin",
            "Dropbox-API-Select-User",
            "Dropbox-Api-Arg"
        };

        /// <summary>
        /// Both the init args and their Configuration must be non-null. The same Configuration
        /// supplies the export timeout used here and builds the WebRequestHelper.
        /// </summary>
        public DropboxRequest(IDropboxServiceInitArgs dropboxServiceInitArgs) : base(dropboxServiceInitArgs)
        {
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs, nameof(dropboxServiceInitArgs));
            ThrowIf.Argument.IsNull(dropboxServiceInitArgs.Configuration, nameof(dropboxServiceInitArgs.Configuration));

            _configuration = dropboxServiceInitArgs.Configuration;
            _requestHelper = new WebRequestHelper(_configuration);
        }
        /// <summary>
        /// Request dropbox resource content bytes
        /// </summary>
        public Stream GetDropboxFileStream(InternalDocument document, String resourceUrl, long from, long to, String payLoad, String userTeamMemberId, String tempFile, String adminMemberId = null)
        {
            HttpWebRequest httpWebRequest;
            Stream remoteStream;
            Stream result = null;

            if (Logger.IsTraceEnabled)
            {
                Logger.Trace("GetDropboxFileStream from API '{0}' for range {1}-{2}", resourceUrl, from, to);
            }

            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(resourceUrl);
                httpWebRequest.UserAgent = VersionHelper.GetUserAgent();
                httpWebRequest.Headers["Authorization"] = "Bearer " + GetToken();
                // Select-User is sent only when no admin member id is given. When an admin id is
                // present, Select-Admin is sent in its place.
                if (!String.IsNullOrEmpty(userTeamMemberId) && String.IsNullOrEmpty(adminMemberId))
                {
                    httpWebRequest.Headers["Dropbox-API-Select-User"] = userTeamMemberId;
                }
                if (!String.IsNullOrEmpty(adminMemberId))
                {
                    httpWebRequest.Headers["Dropbox-API-Select-Admin"] = adminMemberId;
                }
                // payLoad goes into the Dropbox-Api-Arg header as-is, and keep-alive is off, so
                // each call opens its own connection.
                httpWebRequest.Headers["Dropbox-Api-Arg"] = payLoad;
                httpWebRequest.Timeout = _configuration.DropboxTimeoutExport;
                httpWebRequest.KeepAlive = false;
                httpWebRequest.Method = RequestMethod.POST.ToString();
                // The range is inclusive at both ends, so from=0 and to=1023 request the first
                // 1024 bytes.
                httpWebRequest.AddRange(from, to);

                // The remote stream is closed when this block ends, so the stream returned by
                // GetEncryptedHashStream cannot depend on it still being open.
                using (remoteStream = httpWebRequest.GetResponse().GetResponseStream())
                {
                    result = _requestHelper.GetEncryptedHashStream(document, remoteStream, tempFile);
                }
            }
            catch (Exception ex)
            {
                // Clean up the streams that may have been opened, but not closed, to
                // ensure we do not leave file handles open
                result?.Dispose(); // No-op if the stream is closed or null;
                
                // If HandleException returns false, the error is wrapped as non-retryable; if it
                // returns true, the original exception is rethrown with its stack.
                // _convertToMigrateException can itself throw, and that exception then escapes in
                // place of the wrapper.
                if (!WebRequestHelper.HandleException(ex))
                {
                    // Change the exception's message to provide more information and context
                    throw new NonRetryableException("Non-retryable error in GetDropboxFileStream: " + ex.Message, _convertToMigrateException(ex));
                }

				throw;
            }

            return result;
        }

        /// <summary>
        /// Runs the same range loop and hash check as the overload below, but each chunk goes
        /// through downloadChunk and a request wrapper built by the factory.
        /// </summary>
        [Obsolete]
        public Stream GetDropboxFileStreamChunk(
			IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory,
			InternalDocument document, 
			IRetryExecuter retryExecuter,
			int chunkSize,
			HashedResettableCryptoStreamWrapper hashedStream,
			Uri uri,
			WebHeaderCollection headers)
        {
            try
            {
                if (Logger.IsTraceEnabled)
                {
                    Logger.Trace("GetDropboxFileStreamChunk {0} for item {1} '{2}'", uri, document.Id, document.Title);
                }

                long fileSize = document.FileSize;
                long currentChunkStart = 0;
                while (currentChunkStart <= fileSize)
                {
                    long chunkStart = currentChunkStart;
                    long chunkEnd = Math.Min(currentChunkStart + chunkSize - 1, document.FileSize);
                    if (chunkStart >= chunkEnd)
                    {
                        break;
                    }

                    downloadChunk(uri, "GET", false, chunkStart, chunkEnd, headers, AllowedHeaders, _configuration.DropboxTimeoutExport, httpWebRequestWrapperFactory, hashedStream);

                    currentChunkStart += chunkSize;
                }
            }
            catch (Exception ex)
            {
                hashedStream?.Stream?.Dispose();
                Logger.Error(ex, "GetDropboxFileStreamChunk failed: {0}", ex.Message);
				throw;
            }

			hashedStream.Stream.Seek(0, SeekOrigin.Begin);
			var currentHash = hashedStream.SourceHash;

            //Compare new hash with if already exists on cloud
            if (!String.IsNullOrEmpty(document.SourceContentHash) && (document.SourceContentHash != currentHash))
            {
                var err = $"Hash mismatch: Source document hash '{document.SourceContentHash}' and downloaded '{currentHash}' document hash don't match";
                Logger.Error(err);
                hashedStream?.Stream?.Dispose();
                throw new NonRetryableException(new HashedStreamException(err));
            }
            return hashedStream.Stream;
        }

		/// <summary>
		/// Fills hashedStream chunk by chunk and returns its stream rewound to position 0. On any
		/// download error the stream is disposed, the error is logged and rethrown, so callers must
		/// not reuse hashedStream after a failure.
		/// </summary>
		public Stream GetDropboxFileStreamChunk(
			InternalDocument document,
			int chunkSize,
			HashedResettableCryptoStreamWrapper hashedStream,
			Uri uri,
			WebHeaderCollection headers)
		{
			try
			{
				if (Logger.IsTraceEnabled)
				{
					Logger.Trace("GetDropboxFileStreamChunk {0} for item {1} '{2}'", uri, document.Id, document.Title);
				}

				long fileSize = document.FileSize;
				long currentChunkStart = 0;
				while (currentChunkStart <= fileSize)
				{
					long chunkStart = currentChunkStart;
					// Example: FileSize 10 and chunkSize 4 request 0-3, 4-7, then 8-10, after
					// which a start of 12 ends the loop. With FileSize 0 the first range is 0-0,
					// and since start equals end nothing is downloaded.
					long chunkEnd = Math.Min(currentChunkStart + chunkSize - 1, document.FileSize);
					if (chunkStart >= chunkEnd)
					{
						break;
					}

					DownloadChunk(uri, chunkStart, chunkEnd, headers, hashedStream);

					currentChunkStart += chunkSize;
				}
			}
			catch (Exception ex)
			{
				hashedStream?.Stream?.Dispose();
				Logger.Error(ex, "GetDropboxFileStreamChunk failed: {0}", ex.Message);
				throw;
			}

			// The stream is rewound before SourceHash is read. An empty SourceContentHash on the
			// document skips the comparison entirely.
			hashedStream.Stream.Seek(0, SeekOrigin.Begin);
			var currentHash = hashedStream.SourceHash;

			//Compare new hash with if already exists on cloud
			if (!String.IsNullOrEmpty(document.SourceContentHash) && (document.SourceContentHash != currentHash))
			{
				var err = $"Hash mismatch: Source document hash '{document.SourceContentHash}' and downloaded '{currentHash}' document hash don't match";
				Logger.Error(err);
				// On a mismatch the stream is disposed and the error is marked non-retryable,
				// because downloading again would give the same content.
				hashedStream?.Stream?.Dispose();
				throw new NonRetryableException(new HashedStreamException(err));
			}
			return hashedStream.Stream;
		}
        /// <summary>
        /// Does nothing when content is null.
        /// </summary>
        private static void writeBodyContent(string content, HttpWebRequest request)
        {
            if (content != null)
            {
                // dropbox doesn't allow body="" so need 'any' word inside since we want -content length = 0
                if (content.Length == 0)
                {
                    content = "any";
                }

                // ContentLength is the UTF-8 byte count rather than the character count, so "é"
                // gives a length of 2.
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(content);
                request.ContentLength = byteArray.Length;
                if (content.Length > 0)
                {
                    using (BinaryWriter postStream = new BinaryWriter(request.GetRequestStream()))
                    {
                        postStream.Write(byteArray);
                        postStream.Flush();
                    }
                }
            }
        }

        /// <summary>
        /// Returns HashedStreamException unchanged, and also any exception that is not a
        /// WebException with a response. For Dropbox JSON errors it throws rather than returns:
        /// DropboxNotFoundException for a "not_found" path tag, otherwise an Exception with a
        /// message or the error summary.
        /// </summary>
        private Exception _convertToMigrateException(Exception exception)
        {
			if (exception is HashedStreamException alreadyMigrateException)
            {
                return alreadyMigrateException;
            }

            if (!(exception is WebException wex) || wex.Response == null)
            {
                return exception;
            }
            else
            {
                _logDetailedExceptionData(wex);

                // The error body is read in full and logged. It is parsed only when it begins with
                // the exact text {"error_summary":; any other body yields an Exception carrying
                // wex.Message.
                using (Stream responseStreamReader = wex.Response.GetResponseStream())
                {
                    using (StreamReader sr = new StreamReader(responseStreamReader))
                    {
                        var json = sr.ReadToEnd();
                        Logger.Error("Response from Dropbox API: {0}", json);

                        if (json.StartsWith("{\"error_summary\":"))
                        {
                            var error = JsonConvert.DeserializeObject<DropboxError>(json);

                            if (error != null)
                            {
                                Logger.Warn("Error information for Dropbox: {0}", error);

                                if (error.ErrorDetail != null && error.ErrorDetail.Path != null)
                                {
                                    //Get a proper situation with path from Dropbox in the exception raised by API:
                                    if (error.ErrorDetail.Path.Tag != null && error.ErrorDetail.Path.Tag.Equals("not_found"))
                                    {
                                        throw new DropboxNotFoundException("Resource was not found.");
                                    }

                                    if (error.ErrorDetail.Path.Tag != null && error.ErrorDetail.Path.Tag.Equals("malformed_path"))
                                    {
                                        throw new Exception("Specified resource path is not utf-8 encoded.");
                                    }

                                    throw new Exception(error.ErrorSummary);
                                }

                                throw new Exception(error.ErrorSummary);
                            }
                            else
                            {
                                // Reached when deserialization yields null; the raw JSON becomes
                                // the message, or wex.Message if the JSON is empty.
                                return new Exception(string.IsNullOrEmpty(json) ? wex.Message : json);
                            }
                        }
                        else
                        {
                            return new Exception(wex.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Logs every response header as one key=value line. It returns early when the exception,
        /// its response or the headers are null.
        /// </summary>
        private void _logDetailedExceptionData(WebException wex)
        {
            var response = (HttpWebResponse)wex?.Response;

            if (wex?.Response?.Headers == null)
            {
                // no response to read the details from, exiting early
                return;
            }

            var additionalDetails = new StringBuilder();

            foreach (var headerKey in response.Headers.AllKeys)
            {
                additionalDetails.AppendWindowsEndOfLine($"{headerKey}={response.Headers[headerKey]}");
            }

            Logger.Warn("Response HTTP headers: {0}", additionalDetails);
        }

        /// <summary>
        /// Requests one inclusive byte range with a GET on the shared HttpClient, adding user
        /// agent, bearer token and every value of every caller header. It writes the whole body to
        /// hashedStream, so chunks must be called in ascending order.
        /// </summary>
        private void DownloadChunk(
            Uri uri,
            long chunkStart,
            long chunkEnd,
            System.Collections.Specialized.NameValueCollection headers,
            HashedResettableCryptoStreamWrapper hashedStream)
        {
            HttpResponseMessage response = null;
            try
            {
                var httpRequstMessage = new HttpRequestMessage(HttpMethod.Get, uri);
                httpRequstMessage.Headers.Range =
                    new System.Net.Http.Headers.RangeHeaderValue(chunkStart, chunkEnd);

                httpRequstMessage.Headers.UserAgent.ParseAdd(VersionHelper.GetUserAgent());
                httpRequstMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", GetToken());

                for (var i = 0; i < headers.Count; i++)
                {
                    var key = headers.GetKey(i);

                    foreach (var value in headers.GetValues(i))
                        httpRequstMessage.Headers.Add(key, value);
                }

                // The async calls are run synchronously through TaskHelper.
                // EnsureSuccessStatusCode turns any non-2xx status into an exception, which the
                // catch block below then handles.
                response = TaskHelper.ExecuteSyncTask(() => HttpClient.SendAsync(httpRequstMessage));
                response.EnsureSuccessStatusCode();

                // The entire chunk is buffered in memory before being written, so memory use grows
                // with chunkSize.
                var data = TaskHelper.ExecuteSyncTask(() => response.Content.ReadAsByteArrayAsync());

                TaskHelper.ExecuteSyncTask(() => hashedStream.Stream.WriteAsync(data, 0, data.Length));
            }
            catch (Exception ex)
            {
                // Wrapping as non-retryable happens only when a response exists and
                // HandleException rejects it. Failures before any response, such as network
                // errors, are rethrown unchanged.
                if (response != null && !WebRequestHelper.HandleException(response))
                {
                    // Change the exception's message to provide context
                    throw new NonRetryableException($"Non-retryable error in DownloadChunk: {ex.Message}", this._convertToMigrateException(ex));
                }

                throw;
            }
            finally
            {
                // The response is disposed on every path, whether the chunk succeeded or failed.
                response?.Dispose();
            }
        }

        /// <summary>
        /// Builds the request through the factory, then overwrites Authorization with a fresh
        /// bearer token before the chunk is processed.
        /// </summary>
        private void downloadChunk(Uri uri, string method, bool keepAlive, long from, long to, WebHeaderCollection headers, List<String> allowedHeaders, int timeout, IHttpWebRequestWrapperFactory httpWebRequestWrapperFactory, HashedResettableCryptoStreamWrapper hashedStream)
        {
            IHttpWebRequestWrapper request = httpWebRequestWrapperFactory.GetHttpWebRequestWrapper(uri, method, keepAlive, from, to, headers, allowedHeaders, timeout);
            request.Headers.Set("Authorization", "Bearer " + GetToken());

            // process chunk
            DownloadChunk(request, hashedStream);
        }
    }
}
