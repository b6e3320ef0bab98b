/*
 * Authenticates against Box with a JWT grant, downloads file content with the resulting token, and
 * turns failed Box responses into typed exceptions. The constructor calls InitializeToken, which
 * gets a fresh access token from RequestJwtToken and stores it in _boxCache. GetBoxFileStream
 * sends a bearer-authorised GET, which can be ranged or made on behalf of another user. It passes
 * the response body and a temp file path to WebRequestHelper.GetEncryptedHashStream. On failure,
 * WebRequestHelper.HandleException receives handleTokeRefresh as its refresh callback, and errors
 * it does not handle are wrapped using HandleSpecificExceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using NLog;
using Newtonsoft.Json;
using System.IO;
using System.Transactions;
using MelveVia.Migrate.Migration.Box.Models;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace MelveVia.Migrate.Migration.Box
{
    public partial class BoxRequest
    {
        public const int SLEEP_TIME = 400;
        private static readonly Logger _logger = LogManager.GetLogger("BoxRequest");
        private readonly string _adminEmail;
        /// <summary>
        /// Current access token. It is replaced by InitializeToken, RefreshOrGetToken or the
        /// multi-server branch of handleTokeRefresh, and it is read for the Authorization header of
        /// each download.
        /// </summary>
        private BoxOAuthCache _boxCache;
        private readonly string _sid;
        private readonly Configuration _configuration;
        private readonly IRetryExecuter _retryExecuter;
        private readonly WebRequestHelper _webRequestHelper;

        public BoxRequest(Configuration configuration, string userId, string adminEmail, bool isTestConnection = false, int platformConnectionId = 0)
        {
            _configuration = configuration;
            _sid = userId;
            _adminEmail = adminEmail;
            // Only a connection test for a stored connection skips saving the token. For example,
            // isTestConnection=true with id 5 gives true, so InitializeToken does not save; with
            // id 0 it gives false, so the token is saved to the shared store.
            var getNewToken = isTestConnection && platformConnectionId > 0;
            InitializeToken(getNewToken);
            // Guards against InitializeToken leaving no token, so the object is never built
            // without credentials.
            if (_boxCache == null)
            {
                _logger.Debug("Fail to authenticate JWT connection");
                throw new BoxException("Credential Invalid");
            }

            _webRequestHelper = new WebRequestHelper(configuration);
            var retryCount = _configuration.BoxRetryCountExport;
            // The retry count comes from configuration and SLEEP_TIME is the second setting;
            // BoxServiceBase builds the same configuration for its own executer.
            var executerConfig = new RetryExecuterManualConfiguration(retryCount, SLEEP_TIME, 10000);
            _retryExecuter = new RetryExecuterBase(executerConfig);
        }

        public Stream GetBoxFileStream(InternalDocument document, long from, long to, string tempFile, string userBoxId = null)
        {
            Stream sourceStream = null;
            if (_logger.IsTraceEnabled) _logger.Trace("GetBoxFileStream and document.StreamLocation " + document.StreamLocation + ". from: " + from + " to: " + to);
            try
            {
                var request = WebRequest.Create(document.StreamLocation) as HttpWebRequest;
                if (_boxCache != null)
                {
                    request.Headers["Authorization"] = @"Bearer " + _boxCache.AccessToken;
                }

                // As-User makes the token act for that Box user; the header is left off when
                // userBoxId is null or empty.
                if (!string.IsNullOrEmpty(userBoxId))
                {
                    request.Headers[@"As-User"] = userBoxId;
                }

                request.Headers["X-Rep-Hints"] = @"[jpg?dimensions=1024x1024][pdf][mp3][mp4][swf][jpg][png]";
                request.UserAgent = VersionHelper.GetUserAgent();
                request.Timeout = _configuration.BoxTimeoutExport;
                request.KeepAlive = false;

                request.Method = RequestMethod.Get.ToString();
                // A range is requested only when both bounds are positive, so from=0 downloads the
                // whole file even if to is set. For example, from=100 and to=199 sends Range
                // bytes=100-199.
                if (from > 0 && to > 0) request.AddRange(from, to);
                var forClosing = request.GetResponse().GetResponseStream();
                try
                {
                    sourceStream = _webRequestHelper.GetEncryptedHashStream(document, forClosing, tempFile);
                }
                finally
                {
                    // The network stream is closed in every case once the helper returns or
                    // throws; sourceStream is whatever the helper produced.
                    if (forClosing != null) forClosing.Dispose();
                }
            }
            catch (Exception e)
            {
                if (sourceStream is not null) sourceStream.Dispose();
                var webException = e as WebException;
                // A 403 is only logged here as the concurrent-request limit, and then it goes
                // through the same handling as any other error.
                if (webException != null && webException.Response != null && ((HttpWebResponse)webException.Response).StatusCode == HttpStatusCode.Forbidden) _logger.Warn("MaxConcurrentRequestsPerUser - returned 403");
                // When HandleException returns false, the error becomes a NonRetryableException
                // whose inner exception comes from HandleSpecificExceptions. Otherwise the
                // original exception is rethrown unchanged.
                if (!WebRequestHelper.HandleException(e, new Action(handleTokeRefresh))) throw new NonRetryableException("Failed to get file from export due to: " + e.Message, HandleSpecificExceptions(e));
                throw;
            }

            return sourceStream;
        }

        /// <summary>
        /// Builds the inner exception from the error response body. A HashedStreamException or an
        /// exception without a response passes through unchanged. Because a 404 throws
        /// BoxFolderNotFoundException from here, GetBoxFileStream then throws that instead of
        /// NonRetryableException.
        /// </summary>
        private Exception HandleSpecificExceptions(Exception wex)
        {
            if (wex is HashedStreamException)
                return wex;
            var webException = wex as WebException;
            if (webException?.Response == null)
                return wex;

            var code = ((HttpWebResponse)webException.Response).StatusCode;
            var requestId = GetBoxRequestId(webException);

            var stream = webException.Response.GetResponseStream();
            try
            {
                using var sr = new StreamReader(stream);

                var objectText = sr.ReadToEnd();
                if (objectText.Contains("code"))
                {
                    // A 409 body is read as BoxConflictError; any other body containing "code" is
                    // read as BoxApiError.
                    if (code == HttpStatusCode.Conflict)
                    {
                        var boxError201 = JsonConvert.DeserializeObject<BoxConflictError>(objectText);
                        _logger.Warn("BoxError 201 {0}", boxError201);
                        return new BoxException(boxError201.ToString());
                    }
                    var be = JsonConvert.DeserializeObject<BoxApiError>(objectText);
                    if (be != null && code == HttpStatusCode.NotFound)
                    {
                        throw new BoxFolderNotFoundException(be.ToString());
                    }

                    // ParseMessage maps storage-limit and name-clash texts to short keys; other
                    // texts pass through.
                    var message = ParseMessage(be.ToString());
                    _logger.Warn("BoxError {0}", message);
                    return new BoxException(message);
                }
                // Bodies without "code" that still look like JSON are read as the simpler BoxError
                // shape.
                if (objectText.StartsWith("{"))
                {
                    var be = JsonConvert.DeserializeObject<BoxError>(objectText);
                    _logger.Warn("BoxError {0}", be);
                    return new BoxException(be.ToString());
                }
                _logger.Warn("Request error: {0}. Box Request-ID = {1}", objectText, requestId);
                if (string.IsNullOrEmpty(objectText) && !string.IsNullOrEmpty(requestId))
                {
                    // With an empty body, the message is built from the req_id parts of the
                    // Box-Request-Id header. For example, req_id="abc", x=1 splits into two parts;
                    // only the first is kept, and removing the prefix and quotes leaves abc.
                    string[] strArray = Enumerable.ToArray(Enumerable.Select(Enumerable.Where(requestId.Split(','), (x => x.Contains("req_id"))), (x => x.Replace("req_id=", "").Replace("\"", "").Trim())));
                    string message = string.Join(",", strArray);
                    return new BoxException(ParseMessage(message));
                }
                return new BoxException(objectText);
            }
            finally
            {
                if (stream != null) stream.Dispose();
            }
        }

        /// <summary>
        /// Writes body as UTF-8, replacing an empty body with the literal "Body". ContentLength
        /// counts bytes, not characters, so "é" gives 2, and it must be set before GetRequestStream
        /// opens the stream.
        /// </summary>
        private void WriteBodyToRequest(string body, HttpWebRequest request)
        {
            const string defaultBody = "Body";
            if (body.Length == 0) body = defaultBody;
            var bytes = System.Text.Encoding.UTF8.GetBytes(body);
            request.ContentLength = bytes.Length;
            if (body.Length > 0)
            {
                var writer = new BinaryWriter(request.GetRequestStream());
                try
                {
                    writer.Write(bytes);
                    writer.Flush();
                }
                finally
                {
                    writer.Dispose();
                }
            }
        }

        /// <summary>
        /// Token refresh callback. In multi-server mode, the check below runs in a new
        /// ReadCommitted transaction scope. checkLocker falls back to a new GUID and
        /// checkLockerNull to the stored token's Locker. If any row has a non-null locker L, both
        /// columns return L and are equal, so the stored token is reloaded. If no row has one, the
        /// columns are the new GUID and Locker, which differ, so the token is refreshed.
        /// </summary>
        private void handleTokeRefresh()
        {
            if (_configuration.MultiServerMigration)
            {
                _logger.Debug("Running in Multi-Server Mode - Locking on Config");
                var scope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                });
                try
                {
                    var orig = BoxTokenHelper.GetToken(_configuration, _adminEmail);
                    var dba = DbAccessFactory.Create(_configuration, typeof(BoxOAuthCache), true, false, false);
                    //check if someone else also has the lock to the config file
                    var check = "select " +
                    "isnull((select locker from ConfigMigration where locker is not null), @lockerReset) checkLocker," +
                    "isnull((select locker from ConfigMigration where locker is not null), @lockerNull) checkLockerNull";
                    var paramList = new Dictionary<string, object>
                        {{"lockerReset", Guid.NewGuid().ToString()}, {"lockerNull", orig.Locker}};
                    //if nobody else has the locker refresh the token
                    var lockers = dba.ExecuteCustomQuery(check, paramList);
                    if (!Equals(lockers["checkLocker"], lockers["checkLockerNull"]))
                    {
                        RefreshOrGetToken();
                        // The scope is completed only after a refresh; in the other branch it is
                        // disposed uncompleted, which rolls it back.
                        scope.Complete();
                        _logger.Debug("Refreshed the token");
                    }
                    else
                    {
                        _logger.Debug("Another user alredy has the lock. Returning the new lock");
                        _boxCache = BoxTokenHelper.GetToken(_configuration, _adminEmail);
                    }
                }
                finally
                {
                    scope.Dispose();
                }
                return;
            }
            // Single-server mode runs GetFreshToken while holding the mutex named by LockName().
            MutexLocker.LockAndExecute(new Action(GetFreshToken), LockName(), -1);
        }

        /// <summary>
        /// Requests a new JWT token when there is no in-memory refresh token or it equals the
        /// stored one, meaning nobody has updated the store since. Otherwise it adopts the stored
        /// token that someone else already replaced. Because InitializeToken clears RefreshToken,
        /// the first call after construction always requests a new token. A missing stored token
        /// throws Credential Invalid, and every error is logged and rethrown.
        /// </summary>
        private void RefreshOrGetToken()
        {
            try
            {
                BoxOAuthCache freshToken = null;
                _logger.Debug("Refreshing our auth token");
                var newToken = BoxTokenHelper.GetToken(_configuration, _adminEmail);
                if (newToken != null)
                {
                    if (_boxCache == null || string.IsNullOrEmpty(_boxCache.RefreshToken) || _boxCache.RefreshToken.Equals(newToken.RefreshToken))
                    {
                        freshToken = RequestJwtToken();
                        BoxTokenHelper.OAuth2TokenSave(_configuration, _adminEmail, freshToken);
                        _boxCache = freshToken;
                        _logger.Debug("Refreshed our auth token");
                    }
                    else
                    {
                        _boxCache = newToken;
                        _logger.Debug("Got or token");
                    }
                }
                else
                {
                    _logger.Debug("Fail to authenticate JWT connection");
                    throw new BoxException("Credential Invalid");
                }
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Failed to refresh or get token due to: {0}", e.Message);
                throw;
            }
        }

        private string GetBoxRequestId(WebException exceptionWithResponse)
        {
            // Returns null when the exception has no response.
            return ((HttpWebResponse)exceptionWithResponse?.Response)?.GetResponseHeader("Box-Request-Id");
        }

        private string ParseMessage(string message)
        {
            // The checks are case-insensitive substring tests. For example, "Storage limit
            // exceeded" becomes TargetStorageLimit, and null or empty input comes back unchanged.
            if (!string.IsNullOrEmpty(message) && message.ToLower().Contains("storage limit")) message = @"TargetStorageLimit";
            else if (!string.IsNullOrEmpty(message) && message.ToLower().Contains("another item with the same name")) message = @"DestinationNamedFolder";
            return message;
        }

        /// <summary>
        /// Reads the JWT settings through CertificateHelper, then from the local file, and throws
        /// FileNotFoundException if both are empty. It builds the grant with BoxTokenHelper and
        /// posts it synchronously to the Box OAuth token endpoint. A non-success status or empty
        /// body throws BoxException with the body text. If the call yields a null response, the
        /// empty cache created at the start is returned.
        /// </summary>
        internal BoxOAuthCache RequestJwtToken()
        {
            var freshToken = new BoxOAuthCache();
            var jwtSettings = string.Empty;

            var configurationContent = CertificateHelper.GetFileData(_configuration, _configuration.JWTConfigurationFile);
            if (configurationContent != null && configurationContent.Length > 0)
            {
                jwtSettings = System.Text.Encoding.UTF8.GetString(configurationContent);
            }
            // fallback to local file path if certificate content is empty
            if (string.IsNullOrEmpty(jwtSettings) && SafeFileUtils.Exists(_configuration.JWTConfigurationFile))
            {
                jwtSettings = File.ReadAllText(_configuration.JWTConfigurationFile);
            }

            if (string.IsNullOrEmpty(jwtSettings))
            {
                throw new FileNotFoundException("Configuration file not found: " + _configuration.JWTConfigurationFile);
            }

            var jwtAuth = JsonConvert.DeserializeObject<BoxJWTAuthModel>(jwtSettings);
            var grant = BoxTokenHelper.GetBoxJwtAuthCodeContent(jwtAuth);

            try
            {
                using var client = new System.Net.Http.HttpClient();
                var httpResponse =
                    TaskHelper.ExecuteSyncTask(() => client.PostAsync("https://api.box.com/oauth2/token", grant));
                if (httpResponse != null)
                {
                    var responseString =
                        TaskHelper.ExecuteSyncTask(() => httpResponse.Content.ReadAsStringAsync());
                    if (httpResponse.IsSuccessStatusCode && !string.IsNullOrEmpty(responseString))
                    {
                        _logger.Debug("Refreshed the token");
                        freshToken = JsonConvert.DeserializeObject<BoxOAuthCache>(responseString);
                    }
                    else
                    {
                        _logger.Debug("Refresh token failed due to: {0}", responseString);
                        throw new BoxException("Auth failed " + responseString);
                    }
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Failed to refresh token due to: {0}", e.Message);
                throw;
            }

            return freshToken;
        }

        /// <summary>
        /// Each construction requests a new JWT token and saves it to the store unless
        /// CheckTokenExpired is set. Clearing RefreshToken afterwards makes RefreshOrGetToken
        /// request a new token on its first call.
        /// </summary>
        internal void InitializeToken(bool CheckTokenExpired)
        {
            var orig = RequestJwtToken();
            if (!CheckTokenExpired)
                BoxTokenHelper.OAuth2TokenSave(_configuration, _adminEmail, orig);
            _boxCache = orig;
            _boxCache.RefreshToken = string.Empty;
            _logger.Debug("Got auth token after recreating BoxClient");
        }

        /// <summary>
        /// Wrapper that gives MutexLocker.LockAndExecute an Action to run.
        /// </summary>
        private void GetFreshToken()
        {
            RefreshOrGetToken();
        }
    }
}
