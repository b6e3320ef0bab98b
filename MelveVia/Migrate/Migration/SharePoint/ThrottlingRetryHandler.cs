/*
 * Decides, after a SharePoint web request fails, whether to stop with an exception or to wait so
 * the caller can try again, and records continuous throttling in a notification manager resolved
 * through DI. HandleWebException returns normally only after a delay or when nothing matches, so
 * callers treat a return as leave to retry and a throw as the end. FetchHeaderValue follows that
 * pattern, calling itself with a rising retry count until the configured limit. The constructor
 * derives credentials, the request helper and the authentication manager from one configuration
 * resolver, which every method then reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Microsoft;
using MelveVia.Migrate.Migration.Microsoft.Interfaces;
using Microsoft.SharePoint.Client;
using NLog;

namespace MelveVia.Migrate.Migration.SharePoint;

internal partial class ThrottlingRetryHandler
{
	protected ICredentials Credentials = null;

	protected readonly IMicrosoftAuthenticationManager AuthenticationManager;

	protected readonly WebRequestHelper RequestHelper;

	protected IConfigurationResolver ConfigurationResolver;

	/// <summary>
	/// On a 403, each entry is compared case-insensitively against the end of the URL, and a match
	/// ends retries at once instead of waiting.
	/// </summary>
	protected readonly List<string> ExcludedSiteSuffixes = new List<string> { ".m4v", ".mov", ".mp4", ".de5781bdd7cc489f948e9b3f94028d3c", ".8e978ec5eaa74cac8e1d19e00102f116", ".e068e84238a947c1b5e777609b1a0622", ".ec9bf302fcd24ea2acf341267155c488", ".4e115c304244452b9cee17bc4fbb8b30", ".8f0292625c904c1e9e3dbfcebc212d71" };

	protected static readonly Logger Logger = LogManager.GetLogger("dz");

	public ThrottlingRetryHandler(IConfigurationResolver configurationResolver)
	{
		ThrowIf.Argument.IsNull(configurationResolver, "ConfigurationResolver");
		ConfigurationResolver = configurationResolver;
		RequestHelper = new WebRequestHelper(ConfigurationResolver.Configuration);
		Credentials = ConfigurationResolver.Credentials;
		AuthenticationManager = new MicrosoftAuthenticationManager(configurationResolver);
	}

	/// <summary>
	/// On-premise uses network credential authentication. SharePoint Online is accepted only with
	/// Azure app certificate authentication, and any other method throws.
	/// </summary>
	protected ClientContext GetSharePointContext(string url)
	{
		if (ConfigurationResolver.IsSharePointOnPremise)
		{
			return AuthenticationManager.GetNetworkCredentialAuthenticatedContext(url);
		}
		if (ConfigurationResolver.AuthenticationMethod == ExchangeWSAuthenticationMethod.AzureAppCertificateAuthentication)
		{
			return AuthenticationManager.GetAzureADAppOnlyAuthenticatedCertificateContext(url, AuthenticationManager.AzureEnvironment);
		}
		throw new Exception("Invalid Authentication method for SharePoint Online");
	}

	public void HandleWebException(string url, int retryCount, WebException webException, List<HttpStatusCode> delayStatusCodes, List<HttpStatusCode> ignoreStatusCodes, IUserStatistics userStatistics)
	{
		if (webException == null)
		{
			return;
		}
		// A non-empty ignore list stops retrying for every status, without looking at the response
		// code.
		if (ignoreStatusCodes != null && ignoreStatusCodes.Any())
		{
			Logger.Debug("{0} Ignore retry for {1}", url, string.Join(",", ignoreStatusCodes.Select((HttpStatusCode HttpStatusCode) => HttpStatusCode)));
			throw ToFinalException(webException);
		}
		if (webException.Status.Equals(WebExceptionStatus.NameResolutionFailure))
		{
			throw new SharePointSiteNameResolutionException("invalid DNS Address " + url);
		}
		// With no response, only connect, closed-connection, keep-alive and timeout failures wait.
		// Other statuses return at once, so the caller retries without delay.
		if (webException.Response == null)
		{
			if (webException.Status == WebExceptionStatus.ConnectFailure || webException.Status == WebExceptionStatus.ConnectionClosed || webException.Status == WebExceptionStatus.KeepAliveFailure || webException.Status == WebExceptionStatus.Timeout)
			{
				Logger.Warn("Retry Web Exception {0} for {1}", webException.Status, url);
				ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, 0);
			}
		}
		else
		{
			HttpStatusCode statusCode = ((HttpWebResponse)webException.Response).StatusCode;
			// Once a delay list is given, every response status waits with the standard backoff,
			// and 429 and 503 also mark continuous throttling first.
			if (delayStatusCodes != null && delayStatusCodes.Any())
			{
				if (statusCode == HttpStatusCode.TooManyRequests || statusCode == HttpStatusCode.ServiceUnavailable)
				{
					UpdateThrottlingState(active: true);
				}
				Logger.Debug("{0} Calculate Delay for specified status code {1}", url, string.Join(",", delayStatusCodes.Select((HttpStatusCode HttpStatusCode) => HttpStatusCode)));
				ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, 0);
			}
			else
			{
				switch (statusCode)
				{
				case HttpStatusCode.TooManyRequests:
				case HttpStatusCode.ServiceUnavailable:
					HandleThrottling(userStatistics, retryCount, url, webException);
					break;
				case HttpStatusCode.BadGateway:
				case HttpStatusCode.GatewayTimeout:
				case HttpStatusCode.HttpVersionNotSupported:
					ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, 0);
					break;
				// A 403 ends retries for excluded suffixes and raises a site-selected role error
				// when the authentication manager uses site-selected access. Otherwise it waits
				// like a gateway error.
				case HttpStatusCode.Forbidden:
					ThrowIfExcludedSuffix(url, webException);
					if (AuthenticationManager.IsSiteSelected)
					{
						throw new MelveVia.Migrate.Migration.SharePoint.Common.SharePointSiteSelectedRoleException("An unexpected web exception is thrown. Site needs to be selected to avoid 403 errors.");
					}
					ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, 0);
					break;
				// Any other status, such as 404, is not retried.
				default:
					throw ToFinalException(webException);
				}
			}
		}
	}

	private void ThrowIfExcludedSuffix(string url, WebException webException)
	{
		foreach (string item in ExcludedSiteSuffixes)
		{
			if (url.EndsWith(item, StringComparison.OrdinalIgnoreCase))
			{
				throw ToFinalException(webException);
			}
		}
	}

	/// <summary>
	/// Unlike the delay-list path, the throttling state is updated only when user statistics are
	/// supplied. A failure there is logged, so the wait still happens.
	/// </summary>
	private void HandleThrottling(IUserStatistics userStatistics, int retryCount, string url, WebException webException)
	{
		Logger.Warn($"Retry Web Exception Attempt#{retryCount}");
		if (userStatistics != null)
		{
			try
			{
				UpdateThrottlingState(active: true);
			}
			catch (Exception exception)
			{
				Logger.Error(exception, "SetSharePointDelayCounterAndNotifyUI failed");
			}
		}
		int backoffAsSeconds = 0;
		if (webException.Response is HttpWebResponse httpWebResponse)
		{
			string budgetConsumed = httpWebResponse.GetResponseHeader("X-Ms-Ratelimit-Budget-Consumed");
			string throttleInformation = httpWebResponse.GetResponseHeader("x-ms-throttle-information");
			string throttleLimitExceeded = httpWebResponse.GetResponseHeader("x-ms-throttle-limit-exceeded");
			if (!string.IsNullOrEmpty(throttleInformation))
			{
				Logger.Trace("x-ms-throttle-information = {0}", throttleInformation);
			}
			if (!string.IsNullOrEmpty(budgetConsumed))
			{
				Logger.Trace("X-Ms-Ratelimit-Budget-Consumed = {0}, Retry Delay = {1} Seconds", budgetConsumed, retryCount);
				// The budget header value is passed on as the backoff seconds. For example, "30"
				// yields 30, while a non-numeric value or a missing header yields 0.
				if (!int.TryParse(budgetConsumed, out backoffAsSeconds))
				{
					Logger.Warn("Changed BackOffAsSeconds to 0, since Parsing Error");
					backoffAsSeconds = 0;
				}
			}
			if (!string.IsNullOrEmpty(throttleLimitExceeded) && "true".Equals(throttleLimitExceeded, StringComparison.OrdinalIgnoreCase))
			{
				Logger.Warn("ThrottleLimitExceeded {0}", backoffAsSeconds);
			}
		}
		// Every throttled response waits here, with backoffAsSeconds at 0 when no usable budget
		// header was found.
		ExponentialDelayHelper.ExponentialDelay(retryCount, url, webException, 180000, backoffAsSeconds);
	}

	public string FetchHeaderValue(string url, int retryCount)
	{
		string headerValue = string.Empty;
		if (Logger.IsTraceEnabled)
		{
			Logger.Debug("GetMigrationApiVersion() - Start: migrationApiURL: {0}, retryCount: {1}", url, retryCount);
		}
		try
		{
			HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(url);
			httpWebRequest.UserAgent = VersionHelper.GetUserAgent();
			WebRequestHelper.ConfigureNtlmAuthentication(httpWebRequest, url, Credentials);
			httpWebRequest.Timeout = ConfigurationResolver.Timeout;
			// Redirects are not followed, so the header is read from the requested URL's own
			// response.
			httpWebRequest.AllowAutoRedirect = false;
			using WebResponse webResponse = httpWebRequest.GetResponse();
			if (webResponse.Headers != null && webResponse.Headers.Count > 0)
			{
				headerValue = webResponse.Headers["MigApiVersion"];
			}
		}
		catch (Exception ex)
		{
			// With RetryCount 3 this allows the first call plus three retries, each one a nested
			// call. The count is raised before HandleWebException, so the first wait uses attempt
			// 1. Exceptions other than WebException retry with no wait.
			if (retryCount < ConfigurationResolver.RetryCount)
			{
				retryCount++;
				if (ex is WebException exception)
				{
					HandleWebException(url, retryCount, exception, null, null, null);
					// The failed response is closed before recursing, so the next attempt does not
					// hold it open.
					exception.Response?.Close();
				}
				return FetchHeaderValue(url, retryCount);
			}
			// Once the retries are used up, the last exception goes through ToFinalException and is thrown.
			throw ToFinalException(ex);
		}
		return headerValue;
	}

	public void UpdateThrottlingState(bool active)
	{
		// Export direction reports the export blocked state type, and any other direction reports
		// the import one.
		APIThroughputStateType aPIThroughputStateType = ((ConfigurationResolver.Direction == MelveVia.Migrate.Migration.Core.Enums.Direction.Export) ? APIThroughputStateType.ExportAPIBlockedContinuousThrottling : APIThroughputStateType.ImportAPIBlockedContinuousThrottling);
		IThrottlingNotificationManager throttlingNotificationManager = MelveVia.Migrate.Common.DI.DIProvider.Resolve<IThrottlingNotificationManager>();
		// Without a registered manager, nothing is reported and no error is raised.
		if (throttlingNotificationManager == null)
		{
			return;
		}
		if (active)
		{
			throttlingNotificationManager.UpdateThrottlingNotication(ConfigurationResolver.Configuration, DateTime.UtcNow, APIThroughputState.SharePointBlockedContinuousThrottling, aPIThroughputStateType, string.Empty);
		}
		else
		{
			// An inactive call resets the SharePoint state to NA for the same direction.
			throttlingNotificationManager.UpdateThrottlingNotication(ConfigurationResolver.Configuration, DateTime.UtcNow, APIThroughputState.NA, aPIThroughputStateType, string.Empty);
		}
	}
}
