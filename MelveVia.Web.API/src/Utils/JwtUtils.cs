using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using MelveVia.Grpc.Common.Interfaces;
using MelveVia.Grpc.Common.Models.Enums;
using MelveVia.Migrate.Common;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using ObbeNo.Common.User;
using ObbeNo.DataAccess.Models;
using ObbeNo.DataAccess.Repositories;

namespace MelveVia.Web.API.Utils
{
    /// <summary>
    /// Since the only user authentication will be done by an external entity,
    /// we need a utility to allow us to generate and validate tokens from the
    /// service being accessed.
    /// </summary>
    public class JwtUtils : IJwtUtils
    {
        /// <summary>
        /// Configuration supplies lifetimes only; signing material, issuer, audience and key id all
        /// come from the secret provider.
        /// </summary>
        private readonly IConfiguration _configuration;
        private readonly AppDbContext _context;
        private readonly IJwtSecretProvider _jwtSecretProvider;

        public JwtUtils(IConfiguration config, AppDbContext context,
            [FromKeyedServices(AppMetadataType.Jwt)] IJwtSecretProvider jwtSecretProvider)
        {
            _configuration = config ?? throw new ArgumentNullException(nameof(config));
            _context = context ?? throw new ArgumentNullException(nameof(context));
            _jwtSecretProvider = jwtSecretProvider ?? throw new ArgumentNullException(nameof(jwtSecretProvider));
        }

        /// <summary>
        /// Only these claim types are copied into hub tokens; comparison is ordinal, so claim type
        /// casing must match exactly.
        /// </summary>
        private static readonly HashSet<string> AllowedClaimTypes = new(StringComparer.Ordinal)
        {
            AppClaimTypes.UserId,
            AppClaimTypes.Role,
            CredentialClaimTypes.SessionId,
            CredentialClaimTypes.CustomerId,
            ClaimTypes.NameIdentifier, // the claims transformation finds the user's login by it
        };

        /// <summary>
        /// Generates an access token from the user claims passed in and marshals the
        /// claims into the token which will be used to verify in the action filters
        /// </summary>
        /// <param name="claims">claims to add to the token</param>
        /// <returns>access token created from user credentials</returns>
        public (string TokenString, int ExpiresIn) GenerateAccessToken(List<Claim> claims)
        {
            // Null claims throw, but an empty list still yields a signed token with no subject
            // claims.
            ThrowIf.Argument.IsNull(claims);

            var handler = new JwtSecurityTokenHandler();
            // Key id is set on the key so the written token header carries it, letting a validator
            // pick the matching key.
            var keyBytes = _jwtSecretProvider.GetSecretKey(); // returns byte[]
            var key = new SymmetricSecurityKey(keyBytes)
            {
                KeyId = _jwtSecretProvider.GetKeyId()
            };

            var descriptor = new SecurityTokenDescriptor
            {
                Issuer = _jwtSecretProvider.GetIssuer(),
                Audience = _jwtSecretProvider.GetAudience(),
                Subject = new ClaimsIdentity(claims),
                Expires = DateTime.UtcNow.AddMinutes(Convert.ToInt32(_configuration.GetValue<int>("Jwt:AccessExpiration"))),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            };

            var token = handler.CreateToken(descriptor);
            var tokenString = handler.WriteToken(token);
            // Measured after signing, so the result is slightly under the configured lifetime and
            // truncates down; with 15 minutes it reports 899, not 900.
            var expiresInSeconds = (int)(descriptor.Expires!.Value - DateTime.UtcNow).TotalSeconds;

            return (tokenString, expiresInSeconds);
        }

        /// <summary>
        /// Issues a one-minute token for real-time hub connections carrying only whitelisted
        /// claims, so other caller claims never leave in this token.
        /// </summary>
        public (string TokenString, int ExpiresIn) GenerateHubAccessToken(IEnumerable<Claim> userClaims)
        {
            ThrowIf.Argument.IsNull(userClaims);

            var authorizedClaims = userClaims
                .Where(claim => AllowedClaimTypes.Contains(claim.Type))
                .ToList();

            // This adds a second audience value alongside the descriptor's Audience, so the token
            // holds both the provider audience and "hub-access".
            authorizedClaims.Add(new Claim("aud", "hub-access"));

            var handler = new JwtSecurityTokenHandler();
            var keyBytes = _jwtSecretProvider.GetSecretKey(); // returns byte[]
            var key = new SymmetricSecurityKey(keyBytes)
            {
                KeyId = _jwtSecretProvider.GetKeyId() // For hub access
            };

            var descriptor = new SecurityTokenDescriptor
            {
                Issuer = _jwtSecretProvider.GetIssuer(),
                Audience = _jwtSecretProvider.GetAudience(),
                Subject = new ClaimsIdentity(authorizedClaims),
                Expires = DateTime.UtcNow.AddSeconds(60),
                SigningCredentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256)
            };

            var token = handler.CreateToken(descriptor);
            var tokenString = handler.WriteToken(token);
            var expiresInSeconds = (int)(descriptor.Expires!.Value - DateTime.UtcNow).TotalSeconds;

            return (tokenString, expiresInSeconds);
        }

        /// <summary>
        /// We need to be able to generate a refresh token as well so that they
        /// can get an access token as the current one is going to expire over
        /// time and we need to give them a simple means of getting a new
        /// access token
        /// </summary>
        /// <returns>random token from cryptography</returns>
        public RefreshToken GenerateRefreshToken(Guid sessionId)
        {
            // The token value is checked against stored refresh tokens before it is returned, but
            // it is not saved here; the caller must persist it.
            var refreshToken = new RefreshToken
            {
                Token = GenerateUniqueSecureToken(),
                Expires = DateTime.UtcNow.AddMinutes(Convert.ToInt32(_configuration.GetValue<int>("Jwt:RefreshExpiration"))),
                Created = DateTime.UtcNow,
                SessionId = sessionId
            };
            return refreshToken;
        }

        /// <summary>
        /// Generates a unique and secure refresh token. This function attempts to create a random token using
        /// cryptography and ensures it is not already present in any user's refresh token list.
        /// </summary>
        private string GenerateUniqueSecureToken()
        {
            // 64 random bytes encode to an 88-character Base64 string, which the token column must
            // accommodate.
            var randomBytes = RandomNumberGenerator.GetBytes(64);
            var token = Convert.ToBase64String(randomBytes);

            // Runs one database query per attempt, synchronously, across every user's refresh
            // tokens.
            var tokenExists = _context.Users
                .Any(u => u.RefreshTokens.Any(rt => rt.Token == token));

            if (tokenExists)
            {
                // Token clashed, so it will now retry until a unique one is created
                return GenerateUniqueSecureToken();
            }

            return token;
        }
    }
}
