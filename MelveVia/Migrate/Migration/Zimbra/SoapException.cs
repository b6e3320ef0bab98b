/*
 * Wraps a SOAP fault. The constructor that takes a detail string extracts the fault text into the
 * message and the Zimbra error code into ErrorCode, and Message appends that code when it is
 * present.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace MelveVia.Migrate.Migration.Zimbra
{
    [Serializable]
    public class SoapException : Exception
    {
        string _error = null;

        public SoapException()
        { }

        /// <summary>
        /// The base message becomes the caller's message, a newline and the first SOAP 1.2 Text
        /// value from detail.
        /// </summary>
        public SoapException(string message, string detail)
            : base(string.Format("{0}\n{1}", message, GetMessageFromSoapResponse(detail)))
        {
            // If detail is not parseable XML or has no Code element, the whole raw detail is
            // stored, and Message then shows it as the error code.
            _error = GetCodeFromSoapResponse(detail);
        }

        public SoapException(string message, Exception innerException) : base(message, innerException)
        {

        }

        public SoapException(string message) : base(message)
        {

        }

        public string ErrorCode => _error;

        public override string Message
        {
            get
            {
                if (!string.IsNullOrEmpty(_error))
                {
                    return string.Format("{0}\nError code: {1}", base.Message, _error);
                }
                return base.Message;
            }
        }
        /// <summary>
        /// Returns the first Text element in the SOAP 1.2 envelope namespace. When parsing fails or
        /// no such element exists, it returns the input unchanged, and a null input gives null.
        /// </summary>
        public static string GetMessageFromSoapResponse(string resp)
        {
            try
            {
                XDocument doc = XDocument.Parse(resp);
                XNamespace ns = XNamespace.Get("http://www.w3.org/2003/05/soap-envelope");

                var t =
                    from el in doc.Descendants(ns + "Text")
                    select (string)el;

                foreach (string s in t)
                {
                    return s;
                }
            }
            catch (Exception)
            {
            }

            return resp;
        }

        public static string GetCodeFromSoapResponse(string resp)
        {
            try
            {
                XDocument doc = XDocument.Parse(resp);
                // The code is looked up in the urn:zimbra namespace, not the SOAP namespace, and
                // falls back to the raw input in the same way.
                XNamespace ns = (XNamespace)"urn:zimbra";

                var t =
                    from el in doc.Descendants(ns + "Code")
                    select (string)el;

                foreach (string s in t)
                {
                    return s;
                }
            }
            catch (Exception)
            {
            }

            return resp;
        }

    }
}
