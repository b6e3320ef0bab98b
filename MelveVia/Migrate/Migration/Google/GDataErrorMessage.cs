using System;
using System.Linq;
using Newtonsoft.Json;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Matches the JSON error reply shape; the lowercase property names match the JSON keys error
    /// and error_description.
    /// </summary>
    public class GDataErrorMessage
    {
        private string _error;

        private string _error_description;

        public GDataErrorMessage()
        {            
        }

        public string error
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

        public string error_description
        {
            get
            {
                return _error_description;
            }

            set
            {
                _error_description = value;
            }
        }

        /// <summary>
        /// Try to read the error description from a JSON error message, else return the message itself
        /// </summary>
        /// <param name="exceptionMessage"></param>
        /// <returns></returns>
        public static string TryGetErrorDescription(string exceptionMessage)
        {
            // init the return value
            string retVal = exceptionMessage;

            // Any deserialization failure, including non-JSON text, is swallowed so that the
            // original message is returned.
            try
            {
                // deserialize 
                GDataErrorMessage errorMsg =
                    JsonConvert.DeserializeObject<GDataErrorMessage>(exceptionMessage);

                // if we have a message
                if (errorMsg != null && !String.IsNullOrEmpty(errorMsg.error_description))
                {
                    // set the return value
                    retVal = errorMsg.error_description;                    
                }
            }
            catch
            {
            }

            // Returns the input unchanged when it is null, not JSON, or has no error description.
            return retVal;
        }
    }
}
