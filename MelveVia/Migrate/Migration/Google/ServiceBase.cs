/*
 * Builds the OAuth2 parameters and request factories used to call Google APIs as a given user on
 * the export or import side. BuildOAuth2Parameters is the shared core. In MaaS or coop mode
 * without certificate-based auth, it installs a callback that gets tokens from an injected
 * requester through a per-user-and-scope cache. Otherwise it loads a PKCS12 certificate or a JSON
 * private key for the chosen direction. In both cases it then seeds the parameters with any token
 * already cached, and CreateRequestFactory and the GetServiceAccountCredential helpers call it
 * with fixed scopes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.Core.Enums;
using MelveVia.Migrate.Common.DI;
using MelveVia.Migrate.Common.Utils;
using MelveVia.Migrate.Migration.Google.Auth;
using Google.GData.Client;
using MelveVia.Migrate.Migration.Core.Cache;
using MelveVia.Migrate.Migration.Core.MaaS;
using ICSharpCode.SharpZipLib.Core;
using Newtonsoft.Json;
using NLog;

namespace MelveVia.Migrate.Migration.Google;

public class ServiceBase(Core.Configuration configuration)
{
    public const int MaxSleepTime = 60000;
    private static readonly Logger logger = LogManager.GetLogger("ServiceBase");
    protected Core.Configuration _configuration = configuration;

    /// <summary>
    /// The user agent from VersionHelper, passed as the application name to the factory built in
    /// CreateRequestFactory.
    /// </summary>
    public static string AppName => VersionHelper.GetUserAgent();

    public static string ShortAppName => "CloudMigrator";
    
    /// <summary>
    /// Builds parameters with the default Purpose and passes the token helper's OAuth2TokenIssued
    /// to the factory. The timeout and gzip settings come from the GMail configuration values,
    /// while SSL is always on and keep-alive always off.
    /// </summary>
    internal GOAuth2ServiceAccountRequestFactory CreateRequestFactory(string userId, bool isExport, string scopes, string prefix)
    {
        var auth2Parameters = BuildOAuth2Parameters(_configuration, userId, isExport, prefix, default);
        var tokenHelper = new GoogleTokenHelper(_configuration, isExport ? Direction.Export : Direction.Import);
        var gOauth2ServiceAccountRequestFactory = new GOAuth2ServiceAccountRequestFactory(
            scopes, AppName, auth2Parameters, tokenHelper.OAuth2TokenIssued);
        gOauth2ServiceAccountRequestFactory.Timeout = _configuration.GMailTimeout;
        gOauth2ServiceAccountRequestFactory.UseGZip = _configuration.GMailUseGzip;
        gOauth2ServiceAccountRequestFactory.UseSSL = true;
        gOauth2ServiceAccountRequestFactory.KeepAlive = false;
        gOauth2ServiceAccountRequestFactory.CustomHeaders.Add("X-Redirect-Calendar-Shard: true");
        return gOauth2ServiceAccountRequestFactory;
    }

    /// <summary>
    /// scopes is a space-separated list; it is split on single spaces for the token requester and
    /// also forms part of the key in both token cache lookups.
    /// </summary>
    internal static OAuth2Parameters BuildOAuth2Parameters(Core.Configuration configuration, string userId, bool isExport, string scopes, MelveVia.Migrate.Migration.Core.MaaS.Purpose purpose)
    {
        OAuth2Parameters oAuth2Parameters = new OAuth2Parameters
        {
            ClientId = isExport ? configuration.ExportGoogleServiceAccountEmail : configuration.ImportGoogleServiceAccountEmail, 
            ResponseType = "token",
            User = userId, 
            Scope = scopes
        };

        var direction = isExport ? Direction.Export : Direction.Import;
        
        // The external-token path is taken in MaaS mode or coop, and only when
        // AuthBasedOnCertificate is not true; a null MaasSettings counts as not true, so no
        // certificate or key is loaded then.
        if ((MigrationModeResolver.IsMaasMigrationMode || configuration.IsCoop) &&
            configuration.MaasSettings?.AuthBasedOnCertificate != true)
        {
            var tokenHelper = new GoogleTokenHelper(configuration, direction);
            // The callback returns nothing; it fills AccessToken and TokenExpiry on the parameters
            // object it is given.
            oAuth2Parameters.GetAccessTokenByExternalServiceAction = p =>
            {
                var tokenId = tokenHelper.BuildHashedTokenId(userId, scopes);
                var tokenRequester = DIProvider.Resolve<IGoogleAccessTokenRequester>();
                var tokenRequestArguments = new ServiceAccountCredentialArguments()
                {
                    AuthenticationPlatformType = isExport
                        ? AuthenticationPlatformType.Gmail
                        : AuthenticationPlatformType.Engine,
                    UserId = userId,
                    Scopes = scopes.Split(' '),
                    MaasSettings = configuration.MaasSettings,
                    IsExport = isExport,
                    Purpose = purpose
                };
                // The cache check and the token request run under MutexLocker keyed by the hashed
                // token id for this user and scope set.
                MutexLocker.LockAndExecute(() =>
                    {
                        var cachedValue = tokenHelper.GetToken(userId, scopes);
                        if (cachedValue != null)
                        {
                            p.AccessToken = cachedValue.Token;
                            p.TokenExpiry = cachedValue.Expiry;
                        }
                        // A token is reused only while it has more than 60 seconds left. When the
                        // cache is empty, a token already on p is still checked, so one set by an
                        // earlier call can also be reused.
                        if (!string.IsNullOrEmpty(p.AccessToken) && DateTime.UtcNow.AddSeconds(60) < p.TokenExpiry)
                        {
                            logger.Trace("Using cached token: {TokenId}. Expiry: {CachedAccessTokenExpiry}", tokenId, cachedValue?.Expiry);
                            return;
                        }
                        
                        // Blocks on the async request; if it returns no token, p keeps its old
                        // values and nothing is thrown here.
                        var tokenResult = tokenRequester.GetAccessToken(tokenRequestArguments, default).Result;

                        if (!string.IsNullOrEmpty(tokenResult?.AccessToken))
                        {
                            p.AccessToken = tokenResult.AccessToken;
                            // Expiry is stored 60 seconds early: a token that lives 3600 seconds
                            // gets now + 3540, and with the check above it is reused until about
                            // 3480 seconds after it was issued. ExpiresInSeconds must be present
                            // whenever a token is returned.
                            p.TokenExpiry = DateTime.UtcNow.AddSeconds(tokenResult.ExpiresInSeconds!.Value - 60);
                        }
                    },
                    tokenId, -1);
            };
        }
        else
        {
            // Direction picks which authentication method and paths apply; any method other than
            // PKCS12Certificate is treated as a JSON key file.
            if (isExport)
            {
                if (configuration.GoogleExportAuthenticationMethod == GoogleAuthenticationMethod.PKCS12Certificate)
                {
                    oAuth2Parameters.Certificate =
                        CertificateHelper.X509Certificate2(configuration, configuration.ExportGoogleCertificatePath,
                            "notasecret", X509KeyStorageFlags.Exportable);
                }
                else
                {
                    oAuth2Parameters.PrivateKey =
                        GoogleJsonKeyHelper.GetGoogleAuthPrivateKeyFromString(
                            GoogleJsonKeyHelper.GetJsonPrivateKey(configuration,
                                configuration.ExportGoogleJsonPath));
                }
            }
            else if (configuration.GoogleImportAuthenticationMethod == GoogleAuthenticationMethod.PKCS12Certificate)
            {
                oAuth2Parameters.Certificate =
                    CertificateHelper.X509Certificate2(configuration, configuration.ImportGoogleCertificatePath,
                        "notasecret", X509KeyStorageFlags.Exportable);
            }
            else
            {
                oAuth2Parameters.PrivateKey =
                    GoogleJsonKeyHelper.GetGoogleAuthPrivateKeyFromString(
                        GoogleJsonKeyHelper.GetJsonPrivateKey(configuration, configuration.ImportGoogleJsonPath));
            }
        }

        // Seeds the parameters with a token already cached for this user, scope set and direction,
        // or leaves TokenExpiry at DateTime.MinValue when none is cached.
        var cachedAccessToken = GoogleTokenHelper.GetToken(configuration, userId, scopes, direction);
        oAuth2Parameters.AccessToken = cachedAccessToken?.Token;
        oAuth2Parameters.TokenExpiry = cachedAccessToken?.Expiry ?? DateTime.MinValue;
        return oAuth2Parameters;
    }

    /// <summary>
    /// The export-side OAuth parameters of a user's mailbox, with the export mail scopes.
    /// </summary>
    public static OAuth2Parameters GetServiceAccountCredentialEmail(Core.Configuration configuration, string emailAddress)
    {
        // Scopes come from GetMailScopes, so they depend on GoogleExportMailLimitedScopes.
        return BuildOAuth2Parameters(configuration, emailAddress, true, GetMailScopes(configuration, true), MelveVia.Migrate.Migration.Core.MaaS.Purpose.Migration);
    }

    /// <summary>
    /// The export-side OAuth parameters for the groups migration scope, as the user.
    /// </summary>
    public static OAuth2Parameters GetServiceAccountCredentialGroups(Core.Configuration configuration, string emailAddress)
    {
        return BuildOAuth2Parameters(configuration, emailAddress, true, "https://www.googleapis.com/auth/apps.groups.migration", MelveVia.Migrate.Migration.Core.MaaS.Purpose.Migration);
    }

    private static string ToJSON(string context)
    {
        dynamic? deserializedJson;
        try
        {
            deserializedJson = JsonConvert.DeserializeObject(context);
            context = $"{deserializedJson.error.code} {deserializedJson.error.message}";
            try
            {
                context += $" ({deserializedJson.error.errors[0].reason})";
            }
            catch
            {
            }
        }
        catch
        {
        }
        return context;
    }
    
   

    /// <summary>
    /// Returns a space-separated scope list. Limited mode grants read and label access for export,
    /// and insert, label and read access for import; otherwise both directions use the full mail
    /// scope.
    /// </summary>
    public static string GetMailScopes(Core.Configuration configuration, bool isExport)
    {
        if (isExport)
        {
            return configuration.GoogleExportMailLimitedScopes ? 
                "https://www.googleapis.com/auth/gmail.readonly https://www.googleapis.com/auth/gmail.labels"
                : "https://mail.google.com/";
        }

        if (configuration.GoogleImportMailLimitedScopes)
        {
            return "https://www.googleapis.com/auth/gmail.insert https://www.googleapis.com/auth/gmail.labels https://www.googleapis.com/auth/gmail.readonly";
        }
        
        return "https://mail.google.com/";
    }
}
