/*
 * Shape of an OAuth token error body, mapped by Newtonsoft.Json from the keys "error" and
 * "error_description".
 */
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Core.OAuth.Dropbox.Exceptions
{
    public class TokenRequestError
    {
        private string _errorDescription;
        private string _error;

        /// <summary>
        /// The parameterless constructor lets the deserializer create the object before it fills
        /// the properties.
        /// </summary>
        public TokenRequestError()
        {

        }

        [JsonProperty("error_description")]
        public string ErrorDescription
        {
            get
            {
                return _errorDescription;
            }
            set
            {
                _errorDescription = value;
            }
        }

        [JsonProperty("error")]
        public string Error
        {
            get
            {
                return _error;
            }
            set
            {
                _error = value;
            }
        }
    }
}
