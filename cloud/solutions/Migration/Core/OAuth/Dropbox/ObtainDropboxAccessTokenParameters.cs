/*
 * An immutable holder for an authorisation code, a code verifier and a code challenge, plus a
 * lookup key derived by hashing the three together.
 */
using System.Security.Cryptography;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

namespace cloud.solutions.Migration.Core.OAuth.Dropbox
{
    public class ObtainDropboxAccessTokenParameters
    {
        private readonly string _authorisationCode;
        private readonly string _codeVerifier;
        private readonly string _codeChallenge;

        public ObtainDropboxAccessTokenParameters(string authorisationCode, string codeVerifier, string codeChallenge)
        {
            _authorisationCode = authorisationCode;
            _codeVerifier = codeVerifier;
            _codeChallenge = codeChallenge;
        }

        public string AuthorisationCode => _authorisationCode;

        public string CodeVerifier => _codeVerifier;

        public string CodeChallenge => _codeChallenge;

        /// <summary>
        /// Uses the static overload with this instance's values, so both overloads give the same
        /// key for the same inputs.
        /// </summary>
        public string BuildKey()
        {
            return BuildKey(AuthorisationCode, CodeVerifier, CodeChallenge);
        }

        /// <summary>
        /// The parts are joined without a separator, and null parts add nothing. For example,
        /// ("ab","c","d") and ("a","bc","d") both hash "abcd".
        /// </summary>
        public static string BuildKey(string authorisationCode, string codeVerifier, string codeChallenge)
        {
            return StringUtil.SHA1(authorisationCode + codeVerifier + codeChallenge);
        }
    }
}
