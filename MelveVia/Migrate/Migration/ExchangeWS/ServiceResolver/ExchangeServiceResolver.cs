/*
 * Finds a working EWS endpoint for one mailbox and returns an authenticated service object bound
 * to it. ResolveService uses a direct URL override first. Otherwise it uses a cached resolution
 * loaded under a named lock, and failing that it calls ResolveServiceWithFallback, which walks a
 * fixed sequence of candidate URLs through the endpoint resolver and tester. Every candidate goes
 * through IsAuthenticatedService, which records it in a per-instance set. Credentials are built
 * per URL from the configured credential method, and impersonation is applied when the service is
 * created, depending on mailbox type and delegation settings.
 */
using NLog;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;

namespace MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver
{
	public partial class ExchangeServiceResolver
	{
		private readonly Configuration _configuration;
		private readonly IEndpointResolver _endpointResolver;
		private readonly IEndpointTester _endpointTester;
		private readonly ExchangeServiceResolverMode _mode;
		/// <summary>
		/// Case-insensitive set of URLs already tested by this instance. Nothing here clears it, so
		/// URLs tried in one ResolveService call are skipped in later calls on the same resolver.
		/// </summary>
		private readonly HashSet<string> _triedEndpoints;

		// Fallback paths to attempt when the configured URL cannot be reached.
		private readonly string[] _fallbackPaths = { "/EWS/Exchange.asmx", "/ews/exchange.asmx" };

		public ExchangeServiceResolver(Configuration configuration, IEndpointResolver endpointResolver, IEndpointTester endpointTester)
		{
			_configuration    = configuration    ?? throw new System.ArgumentNullException(nameof(configuration));
			_endpointResolver = endpointResolver ?? throw new System.ArgumentNullException(nameof(endpointResolver));
			_endpointTester   = endpointTester   ?? throw new System.ArgumentNullException(nameof(endpointTester));
			_triedEndpoints   = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

			// Determine mode once
			var platformVersion = _configuration.MigrationPlatform;

			// Only ExchangeWS2007 maps to the 2007 mode; newer versions and the O365 platform
			// share the 2010-or-later mode, and any other platform makes construction fail.
			if (platformVersion == MigrationPlatformExport.ExchangeWS2007)
				_mode = ExchangeServiceResolverMode.Exchange2007;
			else if (PlatformVersionHelper.IsExchangeWSExportVersionNewerThan2007(platformVersion) || platformVersion == MigrationPlatformExport.ExchangeWSO365)
				_mode = ExchangeServiceResolverMode.Exchange2010OrLater;
			else
				throw new System.NotSupportedException("Unknown Exchange platform version");
		}

		private static readonly Logger _logger = LogManager.GetLogger("ExchangeServiceResolver");

		public IAuthenticatedService ResolveService(ExchangeServiceResolverArgs args)
		{
			// Direct URL override — bypasses all discovery and fallback logic.
			string directUrl = _configuration.ExchangeWsDirectEWSUrlExport;
			// The override skips the URL cache and the connection test, so the returned service is
			// not probed before use.
			if (!string.IsNullOrEmpty(directUrl))
			{
				_logger.Debug("Using direct EWS URL override for user: {0}", args.UserId);
				var credentials = GetCredentials(directUrl, args);
				return CreateAuthenticatedService(directUrl, credentials, args);
			}

			string originalUrl = _configuration.ExchangeWsAutoDiscoveryUrlExport;

			if (string.IsNullOrEmpty(originalUrl))
			{
				throw new ExchangeServerException("Exchange WS Autodiscovery URL is null!");
			}

			if (!args.UseServiceUrlCache)
			{
				return ResolveServiceWithFallback(originalUrl, args);
			}

			_logger.Debug("Locking and resolving service");
			// Loading, lookup, resolution and saving all run inside the named lock, so concurrent
			// callers cannot interleave reads and writes of the shared cache.
			return MutexLocker.LockAndExecute(() =>
			{
				var urlCache = new InternalDictionaryCache(_configuration, "ExchangeServiceResolver");
				urlCache.Load();

				// A cached URL is returned without a connection test.
				if (urlCache.Items.ContainsKey(originalUrl))
				{
					var cachedUrl = urlCache.Items[originalUrl];
					_logger.Debug("Restoring cached url: {0}", cachedUrl);

					var credentials = GetCredentials(cachedUrl, args);
					return CreateAuthenticatedService(cachedUrl, credentials, args);
				}

				var authService = ResolveServiceWithFallback(originalUrl, args);

				// Replaces the whole dictionary with a single entry, so saving drops any other
				// entries that were loaded from the cache.
				urlCache.Items = new Dictionary<string, string> { { originalUrl, authService.Url } };
				urlCache.Save();

				return authService;
			}, "ExchangeServiceResolver");
		}

		private IAuthenticatedService ResolveServiceWithFallback(string originalUrl, ExchangeServiceResolverArgs args)
		{
			// A malformed or relative configured URL throws here, before any candidate is probed.
			var originalUri = new System.Uri(originalUrl);

			_logger.Debug("Resolving service for user: {0} URL: {1}", args.UserId, originalUri);

			// 1. Try the exact configured URL.
			if (PathMatches(originalUri, "/EWS/Exchange.asmx") && IsAuthenticatedService(originalUri.AbsoluteUri, args, out var svc))
			{
				_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, originalUri);
				return svc;
			}

			_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, originalUri);

			// 2. When the URL already points at a known EWS path, resolve it directly.
			if (_fallbackPaths.Any(p => PathMatches(originalUri, p)))
			{
				string discoveredUrl = _endpointResolver.ResolveEndpoint(originalUri.AbsoluteUri, _mode, args);
				if (!string.IsNullOrEmpty(discoveredUrl) && IsAuthenticatedService(discoveredUrl, args, out var discoveredSvc))
				{
					_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, discoveredUrl);

					return discoveredSvc;
				}
			}

			// 3. Try alternative well-known paths (covers on-prem & Online variants).
			foreach (var alternativePath in _fallbackPaths)
			{
				// Combining with an absolute path replaces the whole path and query but keeps
				// scheme, host and port. For an autodiscover URL on host H, this yields
				// H/EWS/Exchange.asmx and then H/ews/exchange.asmx.
				var candidateUri = new System.Uri(originalUri, alternativePath);
				_logger.Debug("Trying fallback path for user: {0} URL: {1}", args.UserId, candidateUri.AbsoluteUri);

				string discoveredUrl = _endpointResolver.ResolveEndpoint(candidateUri.AbsoluteUri, _mode, args);
				if (!string.IsNullOrEmpty(discoveredUrl) && IsAuthenticatedService(discoveredUrl, args, out var discoveredSvc))
				{
					_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, discoveredUrl);
					return discoveredSvc;
				}
			}

			// 4. Last resort: probe the original URL (with autodiscover path intact)
			_logger.Debug("Resolving service for user: {0} URL: {1}", args.UserId, originalUri.AbsoluteUri);

			// If the resolver returns a URL tried in an earlier step, it is rejected at once
			// without a new test.
			string lastProbeUrl = _endpointResolver.ResolveEndpoint(originalUri.AbsoluteUri, _mode, args);
			if (!string.IsNullOrEmpty(lastProbeUrl) && IsAuthenticatedService(lastProbeUrl, args, out var lastSvc))
			{
				_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, lastProbeUrl);

				return lastSvc;
			}

			// 5. Try the default EWS path on the configured host.
			var authServiceUri = new System.Uri(originalUri, "/EWS/Exchange.asmx");
			_logger.Debug("Resolving service for user: {0} URL: {1}", args.UserId, authServiceUri.AbsoluteUri);
			// Tests the default path as a service URL without going through the endpoint resolver.
			// If an earlier step already tested this exact string, it is skipped.
			if (IsAuthenticatedService(authServiceUri.AbsoluteUri, args, out var authSvc))
			{
				_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, authServiceUri.AbsoluteUri);
				return authSvc;
			}

			// 6. Try the well-known Microsoft autodiscover server
			var autoDiscoverUri = new System.Uri("https://autodiscover-s.outlook.com/autodiscover/autodiscover.xml");
			// The fixed autodiscover address is tested directly as a service URL through the same
			// tester and credential rules.
			if (IsAuthenticatedService(autoDiscoverUri.AbsoluteUri, args, out var autoDiscoverUriSvc))
			{
				_logger.Debug("Resolved service for user: {0} URL: {1}", args.UserId, autoDiscoverUri.AbsoluteUri);
				return autoDiscoverUriSvc;
			}


			_logger.Error("All Exchange WS fallback paths exhausted for user: {0} base URL: {1}", args.UserId, originalUri);

			// Reached only after every candidate above either failed its test or was skipped as
			// already tried.
			throw new ExchangeServerException(
				"Exchange Web Services could not be reached.\n" +
				"Please verify that the configured Exchange URL is correct and reachable.");
		}

		/// <summary>
		/// Returns true when the URI local path matches the given path string exactly (case-insensitive).
		/// </summary>
		internal static bool PathMatches(System.Uri uri, string path) =>
			string.Equals(uri?.LocalPath, path, System.StringComparison.OrdinalIgnoreCase);

		private bool IsAuthenticatedService(string url, ExchangeServiceResolverArgs args, out IAuthenticatedService authSvc)
		{
			// This check runs before any credentials are built, and the URL is recorded before
			// testing, so a URL that fails is also never tested again by this instance.
			if (_triedEndpoints.Contains(url))
			{
				_logger.Warn("Already tried connecting to URL: {1} with user: {0}", args.UserId, url);
				authSvc = null;
				return false;
			}

			_triedEndpoints.Add(url);

			ICredentials credentials = GetCredentials(url, args);

			// Exceptions from building or testing the service are logged and become a false
			// return, just like a false result from TestConnection, so the caller moves on to the
			// next candidate.
			try
			{
				var authenticatedService = CreateAuthenticatedService(url, credentials, args);
				if (_endpointTester.TestConnection(authenticatedService, args))
				{
					authSvc = authenticatedService;
					return true;
				}
			}
			catch (System.Exception ex)
			{
				_logger.Warn("Failed to connect to URL: {1} with user {0}: {2}", args.UserId, url, ex.Message);
				authSvc = null;
			}

			authSvc = null;
			return false;
		}

		private IAuthenticatedService CreateAuthenticatedService(string url, ICredentials credentials, ExchangeServiceResolverArgs args)
		{
			var authenticatedService = new AuthenticatedService(
				_configuration,
				url,
				credentials,
				args.AuthenticationConfiguration);

			// Public folder and site mailboxes are always impersonated. Other mailboxes are
			// impersonated only when the credential method is None and either delegation is off or
			// modern authentication is on. For example, a shared mailbox with UseDelegation true,
			// basic authentication and method None is not impersonated.
			if ((args.UserType.HasValue && (args.UserType == UserType.PublicFolderMailbox || args.UserType == UserType.SiteMailbox)) ||
			    ((!args.UseDelegation || args.AuthenticationConfiguration.UseModernAuthentication) && _configuration.ExchangeWsCredentialMethodExport == ExchangeCredentialMethod.None))
			{
				authenticatedService.ApplyImpersonation(args.UserId, args.UserEmail, args.UserType);
			}

			// The requested server version comes from the export-direction mapping of the
			// configuration, independent of the URL being tested.
			authenticatedService.RequestServerVersion = ExchangeVersionMapper.Map(_configuration, Direction.Export);
			_logger.Debug("Request Server Version: {0}", authenticatedService.RequestServerVersion);
			authenticatedService.PreAuthenticate = true;
			return authenticatedService;
		}

		internal ICredentials GetCredentials(string url, ExchangeServiceResolverArgs args)
		{
			_logger.Trace("Exchange Credentials for user {0} with method: {1}", args.UserId, _configuration.ExchangeWsCredentialMethodExport);

			var uri = new System.Uri(url);

			// OwnCredentials uses the mailbox user's email and password. Any method not listed
			// yields an empty CredentialCache with no entries.
			switch (_configuration.ExchangeWsCredentialMethodExport)
			{
				case ExchangeCredentialMethod.OwnCredentials:
					return GetUserCredentialForUri(uri, args.UserEmail, args.UserPassword);
				case ExchangeCredentialMethod.None: // when None the admin's credentials are used
				case ExchangeCredentialMethod.AdminCredentials:
					return GetAdminCredentialForUri(uri, args.AdminEmail, args.AdminPassword);
			}

			return new CredentialCache();
		}

		private ICredentials GetUserCredentialForUri(System.Uri uri, string userName, string password)
		{
			// The credential is registered only for this URI prefix, with the configured
			// authentication method name as the scheme, so requests to another host find no
			// credential in this cache.
			return new CredentialCache
			{
				{ uri, _configuration.ExchangeWsAuthenticationMethodExport.ToString(), AutodiscoverClient.BuildCredential(userName, password) }
			};
		}

		private ICredentials GetAdminCredentialForUri(System.Uri uri, string userName, string password)
		{
			// When logged-in credentials are enabled, the process's default network credentials
			// are used and the admin name and password are ignored.
			return new CredentialCache
			{
				{ uri, _configuration.ExchangeWsAuthenticationMethodExport.ToString(), _configuration.ExchangeWsUseLoggedInCredentialsExport ? CredentialCache.DefaultNetworkCredentials : AutodiscoverClient.BuildCredential(userName, password) }
			};
		}
	}
}
