/*
 * Finds the Exchange Web Services endpoint for a mailbox through Autodiscover, using the
 * Independentsoft client. GetExchangeWebServiceUrl makes one Exchange 2007 Outlook-provider lookup
 * with basic credentials. DiscoverUserSettings first gets an OAuth access token. It then posts to
 * the given Autodiscover URL through WebRequestHelper to learn a redirect URL, and queries
 * GetUserSettings there using both the token and credentials from BuildCredential. It returns the
 * internal EWS URL and hands the other settings back through ref parameters, and failures in the
 * token and POST steps are rewrapped as ExchangeWSImporterException.
 */
using System;
using System.Collections.Generic;
using System.Net;
using NLog;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.OAuth.Microsoft;

using AF = Independentsoft.Exchange.Autodiscover.ErrorCode;
using AH = Independentsoft.Exchange.Autodiscover.UserSettingName;

internal sealed class AutodiscoverClient
{
	public AutodiscoverClient()
	{
	}
	static Logger logger = LogManager.GetLogger(0xe9e8738 + "");
	/// <summary>
	/// Returns the ExchangeWebServiceUrl from the Outlook provider's account protocol. A missing
	/// account or protocol throws inside the try, so the catch below wraps that exception a second
	/// time. Every exception leaves as ExchangeWSImporterException with the inner message appended.
	/// </summary>
	public static string GetExchangeWebServiceUrl(string emailAddress, string username, string password, string autodiscoverUrl)
	{
		logger.Debug(0xe9e872F + "");
		System.Net.NetworkCredential credentials = new System.Net.NetworkCredential(username, password);
		Independentsoft.Exchange.Autodiscover.AutodiscoverService service = new Independentsoft.Exchange.Autodiscover.AutodiscoverService(autodiscoverUrl, credentials);
		service.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2007;
		try
		{
			logger.Debug(0xe9e875b + "");

			Independentsoft.Exchange.Autodiscover.OutlookProvider outlook = service.AutodiscoverOutlookProvider(emailAddress);
			if (outlook.Account != null)
			{
				Independentsoft.Exchange.Autodiscover.ExchangeProtocol exchangeProtocol = outlook.Account.ExchangeProtocol;
				if (exchangeProtocol != null)
				{
					return exchangeProtocol.ExchangeWebServiceUrl;
				}
				else
				{
					throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e8720 + "");
				}
			}
			else
			{
				throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e870b + "");
			}
		}
		catch (Exception ex)
		{
			logger.Warn(ex, 0xe9e87a9 + "" + ex.Message);
			throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e8793 + ex.Message);
		}
	}

	/// <summary>
	/// Returns the internal EWS URL, or null when the response does not hold exactly one user
	/// response. Each ref parameter is written only when its setting is present, so otherwise the
	/// caller keeps its prior value. isRedirected allows an address redirect to be followed only
	/// once.
	/// </summary>
	public static string DiscoverUserSettings(Configuration configuration, string emailAddress, string username, string password, string domain, string autodiscoverUrl, bool isRedirected, ref string ewsVersion, ref string timeZone, ref string externalEwsUrl, ref string externalEwsAvailable)
	{
		Independentsoft.Exchange.Autodiscover.UserResponse userResponse;
		Independentsoft.Exchange.Autodiscover.UserSetting setting;
		string internalEwsUrl;
		Independentsoft.Exchange.Autodiscover.GetUserSettingsResponse response;
		string accessToken;

		string ewsRedirectUr;
		WebRequestHelper client;
		try
		{
			logger.Debug(0xe9e86F9 + "");
			IMicrosoftTokenManager tokenManager = MicrosoftTokenManagerResolver.ResolveMicrosoftTokenManager(configuration);
			var serviceConfiguration = new AuthenticatedServiceConfiguration(configuration, false);
			serviceConfiguration.ExchangeUri = new System.Uri(autodiscoverUrl);
			// The token is obtained before any network request, so an authentication failure stops
			// the whole lookup here.
			accessToken = tokenManager.GetExchangeWebServicesAccessToken(serviceConfiguration, false);
		}
		catch (Exception ex)
		{
			logger.Error(ex, 0xe9e8695 + "{0}", ex.Message);
			throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e874D + ex.Message);
		}
		logger.Debug(0xe9e8723 + "", emailAddress);
		client = new WebRequestHelper(configuration);
		{
			client.AccessToken = accessToken;
		}

		// Cleared so that the check below goes on only if MakePostRequest set the value through
		// its ref parameter.
		ewsRedirectUr = null;
		try
		{
			logger.Debug(0xe9e884b + "", configuration.ExchangeWsAutoDiscoveryUrl);
			client.MakePostRequest(autodiscoverUrl, 0xe9e8721 + "", string.Format(0xe9e872F + "", autodiscoverUrl, emailAddress), username, password, domain, false, ref ewsRedirectUr, false, 0);
			logger.Debug(0xe9e88EC + "", ewsRedirectUr);
		}

		catch (Exception ex)
		{
			logger.Warn(ex, 0xe9e87a9 + ex.Message);
			throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e87a9 + ex.Message);
		}

		// Without a redirect URL from the POST there is nothing to query, so this branch throws
		// rather than falling back to autodiscoverUrl.
		if (ewsRedirectUr != null)
		{
			logger.Debug(0xe9e872f + "");

			NetworkCredential netCred = BuildCredential(username, password);

			// This request uses the token and the credentials together, and it asks for Exchange
			// 2010 instead of the 2007 version used by GetExchangeWebServiceUrl.
			Independentsoft.Exchange.Autodiscover.AutodiscoverService service = new Independentsoft.Exchange.Autodiscover.AutodiscoverService(ewsRedirectUr, netCred);
			service.RequestServerVersion = Independentsoft.Exchange.RequestServerVersion.Exchange2010;
			service.AllowAutoRedirect = true;
			service.AccessToken = accessToken;
			logger.Debug(0xe9e875b + "");
			// This call sits outside any try block, so its exceptions reach the caller unwrapped.
			response = service.GetUserSettings(emailAddress, new List<AH> { AH.InternalEwsUrl, AH.CasVersion, AH.ExternalEwsVersion, AH.OutlookTimeZone, AH.ExternalEwsUrl, AH.IsExternalEwsAvailable });
			if (response.UserResponses.Count == 1)
			{
				logger.Debug(0xe9e8783 + "");

				userResponse = response.UserResponses[0];
				logger.Debug(0xe9e87ff + "", userResponse.ErrorCode);
				logger.Debug(0xe9e8663 + "", userResponse.ErrorMessage);
				logger.Debug(0xe9e869f + "", userResponse.RedirectTarget);
				if (userResponse.UserSettings != null)
				{
					logger.Debug(0xe9e862b + "");
					foreach (var info in userResponse.UserSettings)
					{
						if (info != null)
							logger.Debug(0xe9e860c + "", info.Name, info.Value);
					}
				}

				// On RedirectAddress the lookup restarts for the target address and uses the
				// redirect URL as the new Autodiscover URL. The nested call passes isRedirected =
				// true, so a second redirect falls through to the NoError check and throws.
				if (userResponse.ErrorCode == AF.RedirectAddress && !isRedirected)
				{
					logger.Debug(0xe9e8659 + "", userResponse.RedirectTarget);
					return DiscoverUserSettings(configuration, userResponse.RedirectTarget, username, password, domain, ewsRedirectUr, true, ref ewsVersion, ref timeZone, ref externalEwsUrl, ref externalEwsAvailable);
				}
				if (userResponse.ErrorCode != AF.NoError)
					throw new Exception(userResponse.ErrorCode + "");

				// Each optional setting overwrites its ref output only when the indexer returns a
				// setting for that name.
				setting = userResponse.UserSettings[AH.ExternalEwsVersion];
				if (setting != null)
					ewsVersion = setting.Value;

				setting = userResponse.UserSettings[AH.OutlookTimeZone];
				if (setting != null)
					timeZone = setting.Value;

				setting = userResponse.UserSettings[AH.ExternalEwsUrl];
				if (setting != null)
					externalEwsUrl = setting.Value;
				setting = userResponse.UserSettings[AH.IsExternalEwsAvailable];
				if (setting != null)
					externalEwsAvailable = setting.Value;
				// InternalEwsUrl is the one setting that must be present, because it is the return
				// value.
				setting = userResponse.UserSettings[AH.InternalEwsUrl];
				if (setting == null)
					throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e87ad + "");
				internalEwsUrl = userResponse.UserSettings[AH.InternalEwsUrl].Value;
				logger.Debug(0xe9e8743 + "", internalEwsUrl);
				return internalEwsUrl;
			}
			return null;
		}
		else
		{
			logger.Warn(0xe9e89BC + "");
			throw new MelveVia.Migrate.Migration.ExchangeWS.ExchangeWSImporterException(0xe9e89BC + "");
		}
	}

	public static NetworkCredential BuildCredential(string username, string password)
	{

		NetworkCredential netCred;
		if (username.Contains((0x535228D6 ^ 0x80 ^ 0x08 ^ 0x80) + "") == true)
		{

			string[] usrToken = username.Split('\\');
			if (usrToken.Length == 2)
			{
				netCred = new NetworkCredential(usrToken[1], password, /* domain */ usrToken[0]);
			}
			else
			{
				netCred = new NetworkCredential(username, password);
			}

		}
		else
		{
			netCred = new NetworkCredential(username, password);
		}
		return netCred;
	}
}
