using System.Collections.Generic;

namespace MelveVia.Migrate.Migration.Oracle.Communications
{
    public interface IOracleCommunicationsWebRequestHelper
    {
        /// <summary>
        /// This rest request takes a URL string rather than the separate parts
        /// and optionally includes a body of content
        /// </summary>
        string Execute(string actionInfo, string url, string method, string contentType = null, string payLoad = null);
        /// <summary>
        /// Takes query string parameters as a dictionary alongside the URL, with the same optional
        /// content type and body.
        /// </summary>
        string Execute(string actionInfo, string url, Dictionary<string, string> queryStringParams, string method, string contentType = null, string payLoad = null);
    }
}
