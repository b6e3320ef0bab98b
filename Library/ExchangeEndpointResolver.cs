/*
 * Resolves the Exchange Web Services endpoint URL for a hostname, using plain HTTP autodiscover or
 * full user-settings discovery. Each hostname is tried at most once per resolver instance. A
 * repeat request returns an empty string, and a failed attempt returns null.
 */
using MelveVia.Migrate.Migration.Core;
using MelveVia.Migrate.Migration.ExchangeWS.ServiceResolver;

using System;
using System.Collections.Generic;

using NLog;


/// <summary>
/// Internal implementation of service URL resolver.
/// </summary>
internal sealed class ExchangeEndpointResolver : IEndpointResolver
{
    /// <summary>
    /// Configuration.
    /// </summary>
    private readonly Configuration _configuration;

    /// <summary>
    /// Hostnames already tried, compared without regard to case. Entries are never removed.
    /// </summary>
    private readonly HashSet<string> _deferredResolves;

    internal ExchangeEndpointResolver(Configuration configuration)
    {
        this._configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        this._deferredResolves = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Convenience overload that drops the token, error, user and redirect outputs of the full
    /// resolve.
    /// </summary>
    public string? ResolveEndpoint(string hostname, ExchangeServiceResolverMode resolveMode, ExchangeServiceResolverArgs args)
    {
        string? accessToken = null;
        string? errorText = null;
        string? userId = null;
        string? redirectUrl = null;
        return this.ResolveEndpoint(hostname, resolveMode, args, ref accessToken, ref errorText, ref userId, ref redirectUrl);
    }

    private static readonly Logger log = LogManager.GetLogger(nameof(ExchangeEndpointResolver));

    public string? ResolveEndpoint(string hostname, ExchangeServiceResolverMode resolveMode, ExchangeServiceResolverArgs args, ref string? accessToken, ref string? errorText, ref string? userId, ref string? redirectUrl)
    {
        // Empty string, not null, marks "already tried", so callers can tell a repeat from a
        // failed resolve.
        if(this._deferredResolves.Contains(hostname))
        {
            log.Warn("[{0}] Deferred resolve to endpoint '{1}' not availible.", args.UserId, hostname);
            return string.Empty;
        }
        // Added before the attempt, so a hostname that throws is also not retried.
        this._deferredResolves.Add(hostname);
        try
        {
            log.Debug("[{0}] Resolve service URL at hostname '{1}'", args.UserId, hostname);

            switch (resolveMode)
            {
                case ExchangeServiceResolverMode.Http:
                    {
                        return AutodiscoverClient.GetExchangeWebServiceUrl(args.UserEmail, args.AdminEmail, args.AdminPassword, hostname);
                    }

                // Every mode other than Http goes through user-settings discovery. It passes the
                // configured export authentication method by name and fills the ref outputs.
                default:
                    {
                        return AutodiscoverClient.DiscoverUserSettings(this._configuration, args.UserEmail, args.AdminEmail, args.AdminPassword,
                            this._configuration.ExchangeWsAuthenticationMethodExport.ToString(), hostname, false, ref accessToken, ref errorText, ref userId, ref redirectUrl);
                    }
            }
        }
        catch (Exception ex)
        {
            // Exceptions are logged at debug level only, and the method falls through to return
            // null.
            log.Debug("[{0}] Error resolving service URL at hostname '{1}'. Ex: {2}", args.UserId, hostname, ex.Message);
        }
        return null;
    }
}
