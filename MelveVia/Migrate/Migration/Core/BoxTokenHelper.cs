/*
 * Handles Box OAuth2 credentials: it loads and saves per-email token caches, deletes the Box auth
 * cache file, and builds the form for a JWT assertion grant. The JWT path runs from
 * GetBoxJwtAuthCodeContent into ExtractKeyAndPassPhrase, which decrypts the app's PEM private key,
 * then through GetRsaKeyParameters and Format, which turn the BouncyCastle key numbers into
 * fixed-length .NET RSAParameters, and CreateRsaFromPrivatePublicKey, which builds the RSA key
 * that signs the token. The two groups share only the static logger.
 */
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Net.Http;
using System.Security.Claims;
using System.Security.Cryptography;
using MelveVia.Migrate.Migration.Core;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using NLog;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.OpenSsl;

namespace MelveVia.Migrate.Migration.Core
{
    public static class BoxTokenHelper
    {
        public const string BOX_AUTH_API_ENDPOINT = "https://api.box.com/oauth2/token";
        /// <summary>
        /// Format string for the browser authorisation step; placeholders {0} to {3} take, in
        /// order, the redirect URI, client ID, Box login and state values.
        /// </summary>
        public const string NONJWT_AUTHORISATIONCODE_ENDPOINT =
            "https://app.box.com/api/oauth2/authorize?response_type=code&redirect_uri={0}&client_id={1}&box_login={2}&state={3}";
        private static readonly Logger Logger = LogManager.GetLogger(nameof(MelveVia.Migrate.Migration.Core.BoxTokenHelper));

        public static BoxOAuthCache GetToken(Configuration configuration, string email)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            try
            {
                var boxOAuthCache = new BoxOAuthCache(configuration, email);
                // Load reports whether an entry exists for this id. A miss returns null, and so
                // does any exception, which is only logged at Debug level, so callers cannot tell
                // a missing token from a failing store.
                return boxOAuthCache.Load(boxOAuthCache.Id) ? boxOAuthCache : null;
            }
            catch (Exception ex)
            {
                Logger.Debug("GetToken hit a exception '{0}' loading OAuth2Token", ex.Message);
                return null;
            }
        }

        public static void OAuth2TokenSave(Configuration configuration, string email, BoxOAuthCache token)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            if (token == null)
            {
                throw new ArgumentNullException(nameof(token));
            }

            try
            {
                // A new cache object is filled from the token's fields, so the stored entry takes
                // this configuration and email; a null refresh token is stored as an empty string,
                // and each save gets a new Locker GUID.
                var cache = new BoxOAuthCache(configuration, email)
                {
                    AccessToken = token.AccessToken,
                    ExpiresIn = token.ExpiresIn,
                    RefreshToken = token.RefreshToken ?? string.Empty,
                    TokenType = token.TokenType,
                    Locker = Guid.NewGuid().ToString()
                };
                
                cache.Save();
            }
            catch (Exception ex)
            {
                Logger.Debug("OAuth2TokenSave hit a exception '{0}' saving OAuth2Token", ex.Message);
                throw;
            }
        }

        public static void Clear(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException(nameof(configuration));
            }

            // Pools are cleared before the delete so that a pooled SQLite connection does not keep
            // the cache file open.
            DatabaseCreator.SQLiteClearAllPools();

            // The file name uses the fixed key "BoxEmail" rather than any user's email, so the
            // same file is removed on every call.
            var location = configuration.StorageContext.GetAuthCacheFileName(configuration.ApplicationName, "BoxEmail");
            
            if (File.Exists(location))
            {
                File.Delete(location);
            }
        }

        /// <summary>
        /// Utilised to get the content required to authenticate JWT accounts
        /// </summary>
        /// <param name="jwtAuthModel"></param>
        /// <returns></returns>
        public static FormUrlEncodedContent GetBoxJwtAuthCodeContent(BoxJWTAuthModel jwtAuthModel)
        {
            if (jwtAuthModel == null)
            {
                throw new ArgumentNullException(nameof(jwtAuthModel));
            }
            
            var rsa = ExtractKeyAndPassPhrase(jwtAuthModel); 
            // create a random jwt.Id, which will be included in the token and afterwards
            // be stored on the server for good measure)
            var bytes = new byte[64]; 
            
            RandomNumberGenerator.Create().GetBytes(bytes);

            // The 64 random bytes encode to an 88-character Base64 string, which becomes the jti
            // claim.
            var jwtId = Convert.ToBase64String(bytes);
            // Create expiration data for 45 seconds from now, each token is intended for use 
            // shortly after creation
            var expirationDate = DateTime.UtcNow.AddSeconds(45);
            
            // Specific claims required by Box
            // 1) aud is always (https://api.box.com/oauth2/token)
            // 2) eid is the enterprise_id to get the service account TOKEN for too
            // 3) jti is a guaranteed unique identifier for this service account token (similar to a nonce)
            var claims = new List<Claim>
            {
                new Claim(JwtRegisteredClaimNames.Sub, jwtAuthModel.EnterpriseID),
                new Claim(JwtRegisteredClaimNames.Aud, BoxConstants.BOX_API_POST_REQUEST_AUDIENCE),
                new Claim(JwtRegisteredClaimNames.Jti, jwtId)
            };

            // The issuer is the client ID, not-before is left unset and expiry is 45 seconds
            // ahead; the subject is the enterprise ID from the claims list, and the header is
            // signed with RS256.
            var token = new JwtPayload(jwtAuthModel.BoxAppSettings.ClientID, BoxConstants.BOX_API_POST_REQUEST_AUDIENCE, claims, null, expirationDate);
            var finalToken = new JwtSecurityToken(new JwtHeader(new SigningCredentials(new RsaSecurityKey(rsa), SecurityAlgorithms.RsaSha256Signature)), token);

            // Generate the token using all the validation data from the model. 
            // By default we build a SHA256 keystream
            var stringToken = new JwtSecurityTokenHandler().WriteToken(finalToken);

            // Encode the Request and return to validate the JWT Token against Box
            return new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>(BoxConstants.BOX_API_GRANTTYPE_KEY, BoxConstants.BOX_API_GRANTTYPE_VALUE),
                new KeyValuePair<string, string>(BoxConstants.BOX_API_ASSERTIONTYPE_KEY, stringToken),
                new KeyValuePair<string, string>(BoxConstants.BOX_API_CLIENTID_KEY, jwtAuthModel.BoxAppSettings.ClientID),
                new KeyValuePair<string, string>(BoxConstants.BOX_API_CLIENTSECRET_KEY, jwtAuthModel.BoxAppSettings.ClientSecret)
            });
        }

        /// <summary>
        /// Support method to get the secondary encryption key and actual keystream from the Box Account
        /// </summary>
        /// <param name="authModel"></param>
        /// <returns></returns>
        private static RSA ExtractKeyAndPassPhrase(BoxJWTAuthModel authModel)
        {
            if (authModel == null)
            {
                throw new ArgumentNullException(nameof(authModel));
            }

            // Get the appAuth for convenience
            var appAuth = authModel.BoxAppSettings.AppAuth;
            // Extract key and passphrase
            var reader = new StringReader(appAuth.PrivateKey);
            var passwordFinder = new PasswordFinder(appAuth.Passphrase);

            // PemReader decrypts the PEM with the passphrase through PasswordFinder. Any object
            // other than an RSA CRT private key fails the cast with InvalidCastException, and a
            // null read reaches GetRsaKeyParameters, which throws ArgumentNullException.
            return CreateRsaFromPrivatePublicKey(GetRsaKeyParameters((RsaPrivateCrtKeyParameters)new PemReader(reader, passwordFinder).ReadObject()));
        }
        
        private static RSA CreateRsaFromPrivatePublicKey(RSAParameters parameter)
        {
            var rsa = RSA.Create();
            rsa.ImportParameters(parameter);
            return rsa;
        }

        private static RSAParameters GetRsaKeyParameters(RsaPrivateCrtKeyParameters privateKey)
        {
            if (privateKey == null)
            {
                throw new ArgumentNullException(nameof(privateKey));
            }

            var result = new RSAParameters
            {
                Modulus = privateKey.Modulus.ToByteArrayUnsigned(),
                Exponent = privateKey.PublicExponent.ToByteArrayUnsigned(),
                P = privateKey.P.ToByteArrayUnsigned(),
                Q = privateKey.Q.ToByteArrayUnsigned()
            };

            // On a BouncyCastle private key, Exponent is the private exponent d. ImportParameters
            // needs D to match the modulus length and DP, DQ and InverseQ to match the prime
            // lengths, so Format pads each one.
            result.D = Format(privateKey.Exponent, result.Modulus.Length);
            result.DP = Format(privateKey.DP, result.P.Length);
            result.DQ = Format(privateKey.DQ, result.Q.Length);
            result.InverseQ = Format(privateKey.QInv, result.Q.Length);

            return result;
        }

        /// <summary>
        /// Left-pads with zero bytes to the exact length. For example, a 127-byte DP for a 128-byte
        /// P is copied to offset 1 of a 128-byte array, which leaves one leading zero. An equal
        /// length is returned as is, and a longer one throws ArgumentException.
        /// </summary>
        private static byte[] Format(Org.BouncyCastle.Math.BigInteger x, int length)
        {
            var xBytes = x.ToByteArrayUnsigned();
            if (xBytes.Length == length)
            {
                return xBytes;
            }
            else if (xBytes.Length > length)
            {
                throw new ArgumentException("Input too big", nameof(x));
            }

            var padded = new byte[length];
            Array.Copy(xBytes, 0, padded, length - xBytes.Length, xBytes.Length);
            return padded;
        }
    }
}
