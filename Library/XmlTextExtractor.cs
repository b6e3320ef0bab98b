/*
 * Turns XML into plain text by joining the inner text of elements with three tag names, each piece
 * prefixed by the same separator. Input that is not XML is returned unchanged.
 */
using NLog;
using System;
using System.Text;
using System.Xml;

internal sealed class XmlTextExtractor
{
	internal static Logger log = LogManager.GetLogger(StringDecoder.DecodeString(-136830550));

	/// <summary>
	/// text is assigned only when no exception occurs; on a failure a warning is logged and the
	/// caller's value is kept. Null or empty input is not XML, so text becomes that input.
	/// </summary>
	public static void ExtractText(string xml, ref string text)
	{
		try
		{
			if (IsXml(xml))
			{
				// A null XmlResolver stops external entities and DTDs from being fetched while
				// parsing.
				var document = new XmlDocument { XmlResolver = null };
				document.LoadXml(xml);

				var firstNodes = document.GetElementsByTagName(StringDecoder.DecodeString(-136830582));
				var secondNodes = document.GetElementsByTagName(StringDecoder.DecodeString(-136830603));
				var thirdNodes = document.GetElementsByTagName(StringDecoder.DecodeString(-136830619));

				var builder = new StringBuilder();

				// Output order is the second tag group, then the first, then the third; elements
				// with empty inner text add nothing.
				if (secondNodes.Count > 0)
				{
					for (var i = 0; i < secondNodes.Count; i++)
					{
						if (secondNodes[i].InnerText.Length > 0)
						{
							builder.Append(StringDecoder.DecodeString(-136830633) + secondNodes[i].InnerText);
						}
					}
				}

				if (firstNodes.Count > 0)
				{
					for (var i = 0; i < firstNodes.Count; i++)
					{
						if (firstNodes[i].InnerText.Length > 0)
						{
							builder.Append(StringDecoder.DecodeString(-136830633) + firstNodes[i].InnerText);
						}
					}
				}

				if (thirdNodes.Count > 0)
				{
					for (var i = 0; i < thirdNodes.Count; i++)
					{
						if (thirdNodes[i].InnerText.Length > 0)
						{
							builder.Append(StringDecoder.DecodeString(-136830633) + thirdNodes[i].InnerText);
						}
					}
				}

				text = builder.ToString();
			}
			else
			{
				text = xml;
			}
		}
		catch (Exception ex)
		{
			log.Warn(ex, StringDecoder.DecodeString(-136830647), ex.Message);
		}
	}

	/// <summary>
	/// Tests by fully parsing the input, so valid XML is parsed twice; only an XmlException yields
	/// false, and other errors reach the caller.
	/// </summary>
	private static bool IsXml(string xml)
	{
		try
		{
			if (!string.IsNullOrEmpty(xml))
			{
				new XmlDocument { XmlResolver = null }.LoadXml(xml);
				return true;
			}

			return false;
		}
		catch (XmlException)
		{
			return false;
		}
	}
}
