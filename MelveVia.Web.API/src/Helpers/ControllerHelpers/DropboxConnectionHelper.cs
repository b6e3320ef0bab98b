/*
 * Starts a Dropbox OAuth authorization with PKCE and later stores the pending PKCE data against a
 * connection. GenerateOAuth creates a verifier/challenge pair and caches a serialized DropboxPKCE
 * record for 120 minutes under a random "D_" key. It returns that key together with the authorize
 * URL. SaveOauth must then be called with the same key before the entry expires. It copies the
 * cached JSON string into an AuthDataEntry and upserts it through the repository built in the
 * constructor. The pending state lives only in the in-process memory cache, so both calls must
 * reach the same process.
 */
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces;
using MelveVia.Migrate.Migration.Core.SqlDatabase.Models;
using MelveVia.Web.API.Helpers.ControllerHelpers.HelperInterfaces;
using MelveVia.Web.API.Helpers.ExceptionTypes;
using MelveVia.Web.API.DTO.Request;
using MelveVia.Web.API.DTO.Response;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Logging;
using ObbeNo.DataAccess;
using System.Text.Json;
using IAuthDataRepository = MelveVia.Migrate.Migration.Core.SqlDatabase.Interfaces.IAuthDataRepository;

namespace MelveVia.Web.API.Helpers.ControllerHelpers;

public class DropboxConnectionHelper : IDropboxConnectionHelper
{
	private readonly ILogger<DropboxConnectionHelper> _logger;
	private readonly IAuthDataRepository _authDataRepository;
	private readonly IMemoryCache _memoryCache;

	public DropboxConnectionHelper(
		ILogger<DropboxConnectionHelper> logger,
		IConnectionFactory connectionFactory,
		IRepositoryFactory repositoryFactory,
		IMemoryCache memoryCache)
	{
		ThrowIf.Argument.IsNull(connectionFactory);
		ThrowIf.Argument.IsNull(repositoryFactory);

		_logger = logger ?? throw new ArgumentNullException(nameof(logger));
		// The repository is built once per helper from the connection string and this instance's
		// id, so every save from this helper targets that store.
		_authDataRepository = repositoryFactory.BuildAuthDataRepository(
			connectionFactory.ConnectionString,
			InstanceHelper.GetInstanceId());
		_memoryCache = memoryCache ?? throw new ArgumentNullException(nameof(memoryCache));
	}

	public DropboxOAuthResponse GenerateOAuth(DropboxOAuthCreateRequest request)
	{
		ThrowIf.Argument.IsNull(request);

		try
		{
			_logger.LogTrace("GenerateOAuth with... {obj}", request.AdminEmail);

			CodeVerifier.Verify(out var codeVerifier, out var codeChallenge);

			// Id and UserId both take the admin email, and Locker is a fresh GUID on every call.
			var model = new DropboxPKCE
			{
				CodeChallenge = codeChallenge,
				CodeVerifier = codeVerifier,
				UserId = request.AdminEmail,
				Id = request.AdminEmail,
				Locker = Guid.NewGuid().ToString()
			};

			// A new random key per call means repeated requests for the same admin never overwrite
			// each other's pending data; the caller must keep the returned key for SaveOauth.
			string key = $"D_{Guid.NewGuid()}";
			_memoryCache.Set(key, JsonSerializer.Serialize(model), TimeSpan.FromMinutes(120));

			// Only the first segment is interpolated; the rest are plain literals, so the {0} and
			// {1} placeholders survive for string.Format below, which fills in the redirect URI
			// and the S256 challenge.
			var redirectUrlTemplate = $"https://www.dropbox.com/oauth2/authorize?client_id={Constants.DropBox.ClientId}" +
									"&redirect_uri={0}&response_type=code&scope=account_info.read files.content.write files.metadata.read" +
									" files.metadata.write file_requests.write sites.write" +
									" files.content.read&token_access_type=offline&code_challenge={1}" +
									"&code_challenge_method=S256";

			var dropBoxAuthUrl = string.Format( redirectUrlTemplate, Constants.DropBox.RedirectUri,
				codeChallenge);

			_logger.LogTrace("success: GenerateOAuth with...");

			return new DropboxOAuthResponse
			{
				Key = key,
				DropBoxAuthUrl = dropBoxAuthUrl
			};
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "error: GenerateOAuth with...");
			throw;
		}
	}

	public void SaveOauth(DropboxOAuthSaveRequest request)
	{
		ThrowIf.Argument.IsNull(request);

		try
		{
			_logger.LogTrace("SaveOauth with...");

			// The boolean result is ignored: a missing or expired key leaves oauthData null and
			// ends in NotFoundException.
			_memoryCache.TryGetValue(request.Key, out var oauthData);

			if (oauthData != null)
			{
				var model = new AuthDataEntry
				{
					ConnectionId = request.ConnectionId,
					Identifier = Constants.DropBox.AuthDataDropBox.ToLowerInvariant(),
					Data = oauthData.ToString()
				};
				_authDataRepository.InsertOrUpdate(model);
				_logger.LogTrace("success: SaveOauth with...");
			}
			else
			{
				throw new NotFoundException("Data for key not found");
			}
		}
		catch (Exception ex)
		{
			// Logged only at trace level and rethrown unchanged, so NotFoundException reaches the
			// caller as is.
			_logger.LogTrace(ex, "error: SaveOauth with...");
			throw;
		}
	}
}
