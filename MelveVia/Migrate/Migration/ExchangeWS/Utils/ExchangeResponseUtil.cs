/*
 * Turns a raw EWS SOAP response string into an XDocument and reads item ids from it.
 * ParseAndValidate parses the string and either returns the document or throws
 * ExchangeWSImporterException with a message built from the response code, the message text and
 * chosen inner-error values. GetItemIdFromResponse reads the first types-namespace ItemId from
 * such a document. The constants hold the namespaces and element and attribute names that both
 * methods search for.
 */
using NLog;
using System;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using Independentsoft.Exchange;

namespace MelveVia.Migrate.Migration.ExchangeWS.Utils
{
	public static class ExchangeResponseUtil
	{
		public const string TYPES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/types";
		public const string ERRORS_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/errors";
		public const string MESSAGES_NAMESPACE = "http://schemas.microsoft.com/exchange/services/2006/messages";
		public const string NO_ERROR_RESPONSE_CODE = "NoError";

		public const string RESPONSE_CODE_ELEMENT_NAME = "ResponseCode";
		public const string MESSAGE_TEXT_ELEMENT_NAME = "MessageText";
		public const string MESSAGE_ELEMENT_NAME = "Message";
		public const string MESSAGE_XML_ELEMENT_NAME = "MessageXml";
		public const string VIOLATION_ELEMENT_NAME = "Violation";
		public const string ITEM_ID_ELEMENT_NAME = "ItemId";
		public const string ID_ATTRIBUTE_NAME = "Id";
		public const string CHANGE_KEY_ATTRIBUTE_NAME = "ChangeKey";
		public const string VALUE_ELEMENT_NAME = "Value";
		public const string NAME_ATTRIBUTE_NAME = "Name";
		public const string INNER_ERROR_MESSAGE_TEXT_VALUE = "InnerErrorMessageText";
		public const string INNER_ERROR_RESPONSE_CODE_VALUE = "InnerErrorResponseCode";

		private static readonly Logger _logger = LogManager.GetLogger("ExchangeResponseUtil");

		/// <summary>
		/// Only the first ResponseCode in the messages, errors or types namespace is checked, so a batch response with
		/// a later failing item passes. A document with no ResponseCode passes as well.
		/// </summary>
		public static XDocument ParseAndValidate(string responseString)
		{
			if (string.IsNullOrEmpty(responseString))
			{
				_logger.Warn("Exchange Service Response is null!");
				throw new ExchangeWSImporterException("Exchange Service Response is empty.");
			}

			_logger.Trace("Exchange Service Response String: {0}", responseString);

			// Malformed XML surfaces as the XmlException from XDocument.Parse, not as
			// ExchangeWSImporterException.
			var documentReponse = XDocument.Parse(responseString);

			// Concat keeps namespace order, so a messages-namespace code wins over errors and
			// types codes wherever they sit in the document; for example, a NoError in messages
			// and an ErrorAccessDenied in errors pass.
			var responseCode = documentReponse.Descendants(XName.Get(RESPONSE_CODE_ELEMENT_NAME, MESSAGES_NAMESPACE))
				.Concat(documentReponse.Descendants(XName.Get(RESPONSE_CODE_ELEMENT_NAME, ERRORS_NAMESPACE)))
				.Concat(documentReponse.Descendants(XName.Get(RESPONSE_CODE_ELEMENT_NAME, TYPES_NAMESPACE))).FirstOrDefault();
			// The comparison is ordinal and case-sensitive, so a value such as "noerror" is
			// treated as a failure.
			if (responseCode != null && !NO_ERROR_RESPONSE_CODE.Equals(responseCode.Value))
			{
				// The text is taken from MessageText in messages, then Message in errors, then
				// MessageText in types, so it may come from a different element than the code;
				// with none found the text reads "With Message: .".
				var messageText = documentReponse.Descendants(XName.Get(MESSAGE_TEXT_ELEMENT_NAME, MESSAGES_NAMESPACE))
					.Concat(documentReponse.Descendants(XName.Get(MESSAGE_ELEMENT_NAME, ERRORS_NAMESPACE)))
					.Concat(documentReponse.Descendants(XName.Get(MESSAGE_TEXT_ELEMENT_NAME, TYPES_NAMESPACE))).FirstOrDefault()
					?.Value;
				var errorMesssage = new StringBuilder($"Response Code was: {responseCode.Value} With Message: {messageText}.\r\n");

				// Only the messages and types namespaces are searched for MessageXml, and only its
				// first match is read.
				var messageXmlElement = documentReponse.Descendants(XName.Get(MESSAGE_XML_ELEMENT_NAME, MESSAGES_NAMESPACE))
					.Concat(documentReponse.Descendants(XName.Get(MESSAGE_XML_ELEMENT_NAME, TYPES_NAMESPACE))).FirstOrDefault();
				if (messageXmlElement != null)
				{
					var xmlElemetns = messageXmlElement.Descendants(XName.Get(VALUE_ELEMENT_NAME, TYPES_NAMESPACE));
					if (xmlElemetns != null && xmlElemetns.Count() > 0)
					{
						// Inner error details are added only when the MessageXml carries Value
						// elements named InnerErrorMessageText or InnerErrorResponseCode; other
						// values are dropped.
						var innerErrorMessageText = xmlElemetns.FirstOrDefault(v => v.Attribute(NAME_ATTRIBUTE_NAME)?.Value == INNER_ERROR_MESSAGE_TEXT_VALUE)?.Value;
						var innerResponseCodeText = xmlElemetns.FirstOrDefault(v => v.Attribute(NAME_ATTRIBUTE_NAME)?.Value == INNER_ERROR_RESPONSE_CODE_VALUE)?.Value;

						if (!string.IsNullOrEmpty(innerErrorMessageText))
						{
							errorMesssage.Append($"Name: {INNER_ERROR_MESSAGE_TEXT_VALUE} Value: {innerErrorMessageText}\r\n");
						}

						if (!string.IsNullOrEmpty(innerResponseCodeText))
						{
							errorMesssage.Append($"Name: {INNER_ERROR_RESPONSE_CODE_VALUE} Value: {innerResponseCodeText}\r\n");
						}
					}
				}

				_logger.Warn(errorMesssage);

				throw new ExchangeWSImporterException(errorMesssage.ToString());
			}

			return documentReponse;
		}

		public static ItemId GetItemIdFromResponse(XDocument documentResponse)
		{
			// Descendants searches the whole document, so with several items in the response only
			// the first ItemId is returned.
			var itemId = documentResponse.Descendants(XName.Get(ITEM_ID_ELEMENT_NAME, TYPES_NAMESPACE)).FirstOrDefault();
			if (itemId == null)
			{
				throw new ExchangeWSImporterException("No ItemId in the webserivce response.");
			}

			// Both Id and ChangeKey attributes are required; a missing one throws
			// NullReferenceException.
			return new ItemId(itemId.Attribute(ID_ATTRIBUTE_NAME).Value, itemId.Attribute(CHANGE_KEY_ATTRIBUTE_NAME).Value);
		}
	}
}
