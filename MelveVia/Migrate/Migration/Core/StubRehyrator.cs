/*
 * Calls a remote rehydrator over REST to check its status and to fetch the content of a stubbed
 * item as bytes. GetEvStatus sends a GET to /api/status and treats anything but 200 as an error.
 * GetStubMimeBytes posts a JSON ReconRequest to /api/recon inside a retry executer. It then
 * decodes the base64 Data of the reply, unzipping it first when the data type is MAILTEMPL. Both
 * paths turn failed replies into StubRehydrationException through MakeResponseException, and the
 * nested Models classes are the JSON shapes of the request and the replies.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Common.Utils;
using Newtonsoft.Json;
using RestSharp;

namespace MelveVia.Migrate.Migration.Core
{
    public class StubRehyrator
    {
        // Logger
        private static readonly NLog.Logger Log = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Check status of the rehydrator - any error is exception, 200 OK the response
        /// </summary>
        /// <param name="url"></param>
        public static void GetEvStatus(string url)
        {
            // A fresh client is built for each call with the shared user agent and no explicit
            // timeout; only the status code is checked, so the reply body is never read.
            IRestClient tClient = RestClientFactory.CreateRestClient(new RestClientOptions(url){ UserAgent = VersionHelper.GetUserAgent() });
            RestRequest tRequest = new RestRequest("/api/status", Method.Get);
            RestResponse response = tClient.Execute(tRequest);
            if (response.StatusCode != HttpStatusCode.OK)
            {
                // MakeResponseException only builds the exception, so it is thrown here; a
                // transport failure, which has no HTTP status, also lands here because its status
                // is not OK.
                throw MakeResponseException(response);
            }
        }

        /// <summary>
        /// Get the MIME bytes of a stubbed item - throws exception if got an error
        /// </summary>
        /// <param name="url"></param>
        /// <param name="apiKey"></param>
        /// <param name="timeout"></param>
        /// <param name="retry"></param>
        /// <param name="savesetId"></param>
        /// <param name="archiveId"></param>
        public static byte[] GetStubMimeBytes(string url, string apiKey, int timeout, int retry, string savesetId, string archiveId)
        {
            // Retries up to the given count, with wait settings of 250 and 10000 (assumed
            // milliseconds). A response without deserialized data is reported with its real
            // status and error, and is retried like other failures.
            return new RetryExecuterBase(new RetryExecuterManualConfiguration(retry, 250, 10000)).Execute(() =>
            {
                // Building REST client
                IRestClient tClient = RestClientFactory.CreateRestClient(new RestClientOptions(url){ UserAgent = VersionHelper.GetUserAgent(), Timeout = TimeSpan.FromMilliseconds(timeout)});
                RestRequest tRequest = new RestRequest("/api/recon", Method.Post);
                // savesetId travels as ExArchiveSignature, ZipResult is set to true and GetLog to
                // false; with no JsonProperty attributes on ReconRequest, the JSON keys are the C#
                // property names.
                string tBodyJson = JsonConvert.SerializeObject(new Models.ReconRequest
                {
                    ApiKey = apiKey,
                    ArchiveId = archiveId,
                    ExArchiveSignature = savesetId,
                    GetLog = false,
                    ZipResult = true
                    
                });
                
                // The already serialized JSON is attached as the raw request body with an
                // application/json content type, so RestSharp sends it as is.
                tRequest.AddParameter("application/json", tBodyJson, ParameterType.RequestBody);
                
                Log.Debug("Connecting to rehydrator: {0} {1}, archive: {2}, saveset: {3}", url, "/api/recon", archiveId, savesetId);

                // Execute<T> tries to deserialize the body into ReconResponse; a body that cannot
                // be mapped leaves Data null, which the next check handles.
                RestResponse<Models.ReconResponse> reconResponse = tClient.Execute<Models.ReconResponse>(tRequest);

                if (reconResponse == null || reconResponse.Data == null)
                {
                    // A null response gets a fixed message. Otherwise MakeResponseException reads
                    // the status and body, so a 500 with an ErrorResponse body reports its
                    // ExceptionMessage.
                    throw reconResponse == null
                        ? new StubRehydrationException($"Rehydrator response is null or with null data, url: {url} {"/api/recon"}")
                        : MakeResponseException(reconResponse);
                }
                
                Log.Debug("Response: url: {0} {1}, code: {2}", url, "/api/recon", reconResponse.StatusCode);
                
                // Only a 200 reply is decoded; any other status falls through to the final throw
                // even when its body was deserialized.
                if (reconResponse.StatusCode == HttpStatusCode.OK)
                {
                    Models.ReconResponse reconData = reconResponse.Data;
                    
                    // A 200 without Data is an error. The first entry of Errors, if present and
                    // non-null, supplies the message: Type X and Description Y give "Response is
                    // with errors [X]: Y". Any further entries are not reported.
                    if (reconData.Data == null)
                    {
                        Models.ReconResponseError[] errors = reconData.Errors;
                        
                        if (errors != null && errors.Length > 0 && errors[0] != null)
                        {
                            throw new StubRehydrationException(
                                $"Response is with errors [{errors[0].Type}]: {errors[0].Description}");
                        }
                        
                        throw new StubRehydrationException("Rehydrator response does not contains data");
                    }
                    Log.Debug("Data type: {0}", reconData.DataType);
                    // DataType is compared by ordinal, case-sensitive equality with the literal as
                    // the receiver. A null or unknown DataType therefore fails both tests and ends
                    // in the final throw rather than in a NullReferenceException.
                    if ("MAILTEMPL".Equals(reconData.DataType))
                    {
                        // Base64 zipped binary
                        using (MemoryStream tMemoryStream = new MemoryStream(Convert.FromBase64String(reconData.Data)))
                        {
                            using (ZipArchive tZipArchive = new ZipArchive(tMemoryStream))
                            {
                                // Needs at least one entry, and the first must end in .eml. Only
                                // that first entry is returned; any others are ignored.
                                if (tZipArchive.Entries != null && tZipArchive.Entries.Count > 0 &&
                                    tZipArchive.Entries[0].Name.EndsWith(".eml", StringComparison.OrdinalIgnoreCase))
                                {
                                    // return MIME
                                    ZipArchiveEntry tMimeEntry = tZipArchive.Entries[0];
            
                                    // The buffer is sized from the entry's Length, which for a
                                    // ZipArchiveEntry is the uncompressed size, and the copy
                                    // starts at offset 0.
                                    byte[] tBuffer = new byte[tMimeEntry.Length];
                                    using (Stream tMimeEntryStream = tMimeEntry.Open())
                                    {
                                        StreamUtils.CopyStreamToFixedSizeByteArray(tMimeEntryStream, ref tBuffer, 0);
                                        // Returning inside the using blocks still disposes the
                                        // entry stream, the archive and the memory stream before
                                        // the bytes leave the lambda.
                                        return tBuffer;
                                    }
                                }
                                else
                                {
                                    throw new StubRehydrationException("Invalid ZIP structure: not containing a single mime message");
                                }
                            }
                        }
                    }
                    else if ("DOCUMENTSINGLE".Equals(reconData.DataType))
                    {
                        // Base64 binary
                        return Convert.FromBase64String(reconData.Data);
                    }
                }
                
                // Error 
                throw MakeResponseException(reconResponse);
            }, "Rehydration", null);
        }

        /// <summary>
        /// Builds, but does not throw, a StubRehydrationException for a failed reply. A non-zero
        /// status makes it try to read the body as an ErrorResponse; a 500 then gives "Rehydrator
        /// response error: [InternalServerError]" followed by its ExceptionMessage. A zero status
        /// skips this step. So does a body that fails to parse, or an empty body that deserializes
        /// to null and throws on ExceptionMessage. All of these fall back to a message built from
        /// ResponseStatus and ErrorMessage.
        /// </summary>
        private static Exception MakeResponseException(RestResponse response)
        {
            if (response.StatusCode != 0)
            {
                try
                {
                    Models.ErrorResponse errorResponse = JsonConvert.DeserializeObject<Models.ErrorResponse>(response.Content);
                    return new StubRehydrationException(
                        $"Rehydrator response error: [{response.StatusCode}] {errorResponse.ExceptionMessage}");
                }
                catch (Exception)
                {
                    // Ignored - classic exception is thrown
                }
            }
            
            return new StubRehydrationException($"Rehydrator response error: [{response.ResponseStatus}] {response.ErrorMessage}");
        
        }
        
        /// <summary>
        /// Holds the JSON shapes exchanged with the rehydrator; none of the properties carries a
        /// JsonProperty attribute, so their C# names are the JSON names Newtonsoft uses.
        /// </summary>
        public class Models
        {
            /// <summary>
            /// Shape of an error body read by MakeResponseException, which uses only
            /// ExceptionMessage; InnerException nests another ErrorResponse of the same shape.
            /// </summary>
            public class ErrorResponse
            {
                private string _message;
                private string _exceptionMessage;
                private string _exceptionType;
                private string _stackTrace;
                private ErrorResponse _innerException;

                public string Message
                {
                    get => _message;
                    set => _message = value;
                }

                public string ExceptionMessage
                {
                    get => _exceptionMessage;
                    set => _exceptionMessage = value;
                }

                public string ExceptionType
                {
                    get => _exceptionType;
                    set => _exceptionType = value;
                }

                public string StackTrace
                {
                    get => _stackTrace;
                    set => _stackTrace = value;
                }

                public ErrorResponse InnerException
                {
                    get => _innerException;
                    set => _innerException = value;
                }
            }
            //------------------------------
            public class ReconResponseError
            {
                /// <summary>
                /// Type and Description form the exception message when a 200 reply comes without
                /// Data.
                /// </summary>
                private string _type;
                private string _description;

                public string Type
                {
                    get => _type;
                    set => _type = value;
                }

                public string Description
                {
                    get => _description;
                    set => _description = value;
                }
            }
            
            public class ReconRequest
            {
                private string _exArchiveSignature;
                private string _archiveId;
                private string _apiKey;

                private bool _zipResult;
 
                private bool _getLog;

                public string ExArchiveSignature
                {
                    get => _exArchiveSignature;
                    set => _exArchiveSignature = value;
                }

                public string ArchiveId
                {
                    get => _archiveId;
                    set => _archiveId = value;
                }

                public string ApiKey
                {
                    get => _apiKey;
                    set => _apiKey = value;
                }

                public bool ZipResult
                {
                    get => _zipResult;
                    set => _zipResult = value;
                }

                public bool GetLog
                {
                    get => _getLog;
                    set => _getLog = value;
                }
            }

            //------------------------------
            public class ReconResponse
            {
                /// <summary>
                /// Data holds base64 text whose meaning depends on DataType: a zip whose first
                /// entry is an .eml file for MAILTEMPL, or the content itself for DOCUMENTSINGLE.
                /// </summary>
                private string _exArchiveSignature;
                private string _archiveId;
                private string _log;
                private string _dataType;
                private string _data;

                private ReconResponseError[] _errors;

                public string ExArchiveSignature
                {
                    get => _exArchiveSignature;
                    set => _exArchiveSignature = value;
                }

                public string ArchiveId
                {
                    get => _archiveId;
                    set => _archiveId = value;
                }

                public string Log
                {
                    get => _log;
                    set => _log = value;
                }

                public string DataType
                {
                    get => _dataType;
                    set => _dataType = value;
                }

                public string Data
                {
                    get => _data;
                    set => _data = value;
                }

                public ReconResponseError[] Errors
                {
                    get => _errors;
                    set => _errors = value;
                }
            }

            //------------------------------
            public class StatusResponse
            {
                private string _connector;
                private string _licenseStatus;

                public string Connector
                {
                    get => _connector;
                    set => _connector = value;
                }

                public string LicenseStatus
                {
                    get => _licenseStatus;
                    set => _licenseStatus = value;
                }
            }
        }
    }
}
