/*
 * Issues HMAC-SHA256 signed JWTs whose subject is the machine name, taking the key, key id, issuer
 * and audience from a keyed IJwtSecretProvider and the lifetimes from ServiceAuthConfig. GetToken
 * caches one token under a lock and regenerates it when none is cached, when a refresh is forced,
 * or once the pre-emptive renewal window before expiry is reached. A forced refresh also tells the
 * secret provider to invalidate its secret, but at most once per configured cooldown.
 */
using System;
using NLog;
using System.Security.Claims;
using System.IdentityModel.Tokens.Jwt;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using MelveVia.Grpc.Common.Configs;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using Microsoft.Extensions.DependencyInjection;

namespace MelveVia.Grpc.Clients.Utils;

public class ServiceJwtProvider : IServiceJwtProvider
{
    private static readonly Logger mLogger = LogManager.GetLogger(nameof(ServiceJwtProvider));

    private readonly ServiceAuthConfig mConfig;

    private readonly IJwtSecretProvider mJwtSecretProvider;

    private readonly object mLock = new();

    private string mCachedToken;

    /// <summary>
    /// MinValue means no token has been issued yet, and ShouldRenewToken then returns true.
    /// </summary>
    private DateTime mExpiryTime = DateTime.MinValue;

    /// <summary>
    /// Starting at MinValue makes the first forced reload pass the cooldown check.
    /// </summary>
    private DateTime mLastSecretReload = DateTime.MinValue;

    public ServiceJwtProvider(IOptions<ServiceAuthConfig> config,
        [FromKeyedServices(AppMetadataType.Auth)] IJwtSecretProvider jwtSecretProvider)
    {
        // Reading config?.Value sends both a null options wrapper and a null Value to the same
        // ArgumentNullException.
        ServiceAuthConfig temp = config?.Value;

        if (temp is null)
        {
            throw new ArgumentNullException(nameof(config));
        }
        
        this.mConfig = temp;

        this.mJwtSecretProvider = jwtSecretProvider ?? throw new ArgumentNullException(nameof(jwtSecretProvider));
    }
    
    public string GetToken(bool forceRefresh = false)
    {
        lock (this.mLock)
        {
            // The reload runs before regeneration so that the new token is signed with whatever
            // key the provider returns after Invalidate.
            if(forceRefresh)
            {
                this.TryForceSecretReload();
            }
            
            // Reuse cached token if still valid (with buffer)
            if (forceRefresh || string.IsNullOrEmpty(this.mCachedToken) || this.ShouldRenewToken(this.mExpiryTime))
            {
                this.mCachedToken = this.GenerateToken();
                // The cached expiry uses the same ExpirationMinutes as the token's exp claim, for
                // example 60 minutes after issue.
                this.mExpiryTime = DateTime.UtcNow.AddMinutes(this.mConfig.ExpirationMinutes);
                mLogger.Trace("Generated new JWT Access token for Auth Service to expire at {0}", this.mExpiryTime);
            }

            return this.mCachedToken;
        }
    }

    /// <summary>
    /// If did not force secret reload and cooldown has not finished, returns.
    /// </summary>
    private void TryForceSecretReload()
    {
        DateTime now = DateTime.UtcNow;
        // Inside the cooldown only the secret invalidation is skipped; GetToken still mints a new
        // token because it checks forceRefresh again.
        if (now - this.mLastSecretReload < TimeSpan.FromSeconds(this.mConfig.SecretReloadCooldownSeconds))
        {
            return;
        }

        this.mLastSecretReload = now;
        this.mJwtSecretProvider.Invalidate();
        mLogger.Info("Forcing reload for secret key");
    }

    /// <summary>
    /// Check current time and the buffer time (eg: 2 minutes) before the expiry time.
    /// If current time surpasses the buffer time, needs a renewal of a new expiration date (JWT token).
    /// The buffer time is used to prevent very close calls/calculation of expiration date for the token
    /// </summary>
    private bool ShouldRenewToken(DateTime token)
    {
        // This guard keeps token.AddMinutes(-n) from going below DateTime.MinValue, which would
        // throw; the initial MinValue expiry lands in the else branch and renews at once.
        if (token - DateTime.MinValue >= TimeSpan.FromMinutes(this.mConfig.PreEmptiveRenewalMinutes))
        {
            // With ExpirationMinutes 60 and PreEmptiveRenewalMinutes 2, a token cached at 10:00
            // expires at 11:00 and is replaced by calls made from 10:58 on.
            DateTime renderNewTokenAt = token.AddMinutes(-this.mConfig.PreEmptiveRenewalMinutes);
            return DateTime.UtcNow >= renderNewTokenAt;
        }
        else
        {
            return true;
        }
    }

    private string GenerateToken()
    {
        // The key bytes, key id, issuer and audience are read from the provider on each
        // generation, so a secret changed after Invalidate is used by the next token.
        SymmetricSecurityKey key = new(this.mJwtSecretProvider.GetSecretKey()) 
            { KeyId = this.mJwtSecretProvider.GetKeyId() };
        
        SigningCredentials credentials = new(key, SecurityAlgorithms.HmacSha256);

        // Only the sub claim is set by hand; the iss, aud and exp claims come from the constructor
        // arguments below.
        Claim[] claims = [new Claim(JwtRegisteredClaimNames.Sub, Environment.MachineName)];

        string issuer = this.mJwtSecretProvider.GetIssuer();
        string audience = this.mJwtSecretProvider.GetAudience();

        JwtSecurityToken token = new(
            issuer: issuer,
            audience: audience,
            claims: claims,
            expires: DateTime.UtcNow.AddMinutes(this.mConfig.ExpirationMinutes),
            signingCredentials: credentials
        );

        return new JwtSecurityTokenHandler().WriteToken(token);
    }
}
