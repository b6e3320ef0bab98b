// Stands in for the Google Data API client (packages Google.GData.Client and Google.GData.Contacts), which no
// registry serves: only the members that the callers use, written from those calls. The access-token call is a
// sign-in service and is not rebuilt: it hands out a local token (see OAuthUtil).
using System.Text;
using System.Xml;

namespace Google.GData.Client
{
    /// <summary>Called when an access token has been issued: user, scopes, token and expiry.</summary>
    public delegate void OAuth2TokenObtained(string user, string scope, string token, DateTime expiry);

    public interface IGDataRequestFactory
    {
    }

    public class GDataRequestFactory : IGDataRequestFactory
    {
        public virtual int Timeout { get; set; } = 100000;
    }

    /// <summary>The request settings of a GData service that signs in as a service account; nothing here sends requests.</summary>
    public class GOAuth2ServiceAccountRequestFactory(string service, string applicationName, OAuth2Parameters parameters, OAuth2TokenObtained notifier)
        : GDataRequestFactory
    {
        public bool UseGZip { get; set; }

        public bool UseSSL { get; set; }

        public bool KeepAlive { get; set; }

        public List<string> CustomHeaders { get; } = new();
    }

    public class Service
    {
        public IGDataRequestFactory RequestFactory { get; set; } = new GDataRequestFactory();
    }

    public class OAuth2Parameters
    {
        public string ClientId { get; set; }

        public string ResponseType { get; set; }

        public string User { get; set; }

        public string Scope { get; set; }

        public string AccessToken { get; set; }

        public string TokenType { get; set; } = "Bearer";

        public DateTime TokenExpiry { get; set; }

        public System.Security.Cryptography.X509Certificates.X509Certificate2 Certificate { get; set; }

        public System.Security.Cryptography.RSA PrivateKey { get; set; }

        /// <summary>When set, it fetches the token instead of the service account flow.</summary>
        public Action<OAuth2Parameters> GetAccessTokenByExternalServiceAction { get; set; }
    }

    public static class OAuthUtil
    {
        /// <summary>
        /// Gets an access token for the parameters' user. An external action, where set, fetches it; otherwise the
        /// stand-in issues a local token for an hour (no sign-in service is reached). The notifier hears of it.
        /// </summary>
        public static void GetServiceAccountAccessToken(OAuth2Parameters parameters, OAuth2TokenObtained notifier)
        {
            if (parameters.GetAccessTokenByExternalServiceAction != null)
            {
                parameters.GetAccessTokenByExternalServiceAction(parameters);
            }
            else
            {
                parameters.AccessToken = "local." + Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                parameters.TokenExpiry = DateTime.UtcNow.AddHours(1);
            }
            notifier?.Invoke(parameters.User, parameters.Scope, parameters.AccessToken, parameters.TokenExpiry);
        }
    }

    public class GDataRequestException : Exception
    {
        public GDataRequestException(string message, Exception innerException = null, string responseString = null)
            : base(message, innerException)
        {
            ResponseString = responseString;
        }

        public string ResponseString { get; }
    }

    /// <summary>An Atom entry; subclasses write their own elements into it.</summary>
    public class AtomEntry
    {
        protected const string AtomNamespace = "http://www.w3.org/2005/Atom";

        public AtomTextConstruct Title { get; set; }

        public void SaveToXml(Stream stream)
        {
            using var writer = XmlWriter.Create(stream, new XmlWriterSettings { Encoding = new UTF8Encoding(false), CloseOutput = false });
            writer.WriteStartElement("entry", AtomNamespace);
            WriteElements(writer);
            writer.WriteEndElement();
        }

        protected virtual void WriteElements(XmlWriter writer)
        {
        }
    }

    public class AtomTextConstruct
    {
        public string Text { get; set; }
    }

    public abstract class AbstractEntry : AtomEntry
    {
    }

    public abstract class AbstractFeed
    {
    }

    public class FeedQuery
    {
    }

    public static class HttpUtility
    {
        public static string UrlDecode(string value) => value == null ? null : Uri.UnescapeDataString(value.Replace('+', ' '));
    }
}

namespace Google.GData.Contacts
{
    public class ContactsService(string applicationName) : Client.Service
    {
    }
}
