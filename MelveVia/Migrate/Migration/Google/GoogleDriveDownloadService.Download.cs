using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using Google.GData.Client;

namespace MelveVia.Migrate.Migration.Google;

// The download half of the Drive download service. GetDocumentStream calls it once it has
// resolved the download location and the access token.
internal sealed partial class GoogleDriveDownloadService
{
	/// <summary>
	/// Downloads the document from its stream location through the Drive service's HTTP client
	/// and copies it, hashed, into the temp file (or memory when no temp path is given, as for
	/// files under 10 MB). A byte range asks for part of the file; its hash cannot match the whole
	/// file's, so a mismatch is then only logged. A failure is retried up to GMailRetryCount
	/// times, renewing the token after a 401.
	/// </summary>
	private Stream DownloadDocumentStream(InternalDocument document, long byteRangeStart, long byteRangeEnd, int retryCount, string tempPath, DisposableStreamGetterOptions options)
	{
		var isRange = byteRangeEnd > 0 && byteRangeEnd >= byteRangeStart;
		try
		{
			using var request = new HttpRequestMessage(HttpMethod.Get, document.StreamLocation);
			request.Headers.UserAgent.ParseAdd(VersionHelper.GetUserAgent());
			if (!string.IsNullOrEmpty(oauthParameters.AccessToken))
			{
				request.Headers.Authorization = new AuthenticationHeaderValue(
					string.IsNullOrEmpty(oauthParameters.TokenType) ? "Bearer" : oauthParameters.TokenType, oauthParameters.AccessToken);
			}

			if (isRange)
			{
				request.Headers.Range = new RangeHeaderValue(byteRangeStart, byteRangeEnd);
			}

			using var response = driveService.HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).GetAwaiter().GetResult();
			if (response.StatusCode == HttpStatusCode.Unauthorized)
			{
				throw new UnauthorizedAccessException($"Download of {document.Id} was refused (401).");
			}

			response.EnsureSuccessStatusCode();
			using var responseStream = response.Content.ReadAsStream();
			var ignoreHashMismatch = isRange || (options?.IgnoreHashNotMatchError ?? false);
			return webRequestHelper.GetEncryptedHashStream(document, responseStream, tempPath, ignoreHashMismatch);
		}
		catch (Exception ex) when (!WebRequestHelper.IsHashedStreamException(ex))
		{
			logger.Debug("Unable to download document: {DocumentId}, Retry: {RetryCount}, Message: {ExMessage}", document.Id, retryCount, ex.Message);
			if (retryCount >= _configuration.GMailRetryCount)
			{
				throw;
			}

			if (ex is UnauthorizedAccessException)
			{
				var tokenHelper = new GoogleTokenHelper(_configuration, isBackup ? Direction.Backup : Direction.Import);
				OAuthUtil.GetServiceAccountAccessToken(oauthParameters, tokenHelper.OAuth2TokenIssued);
			}

			return DownloadDocumentStream(document, byteRangeStart, byteRangeEnd, retryCount + 1, tempPath, options);
		}
	}
}
