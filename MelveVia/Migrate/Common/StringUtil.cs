using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Microsoft.Win32;
using System.Management;
using System.Security.Principal;
using Npgsql;
using NLog;
using SpookilySharp;

namespace MelveVia.Migrate.Common;

public static partial class StringUtil
{
    public const string StrEncryptVersion2 = "v2:";
    public const string StrEncryptDefaultVersion = "v3:";
    private static readonly Logger _logger = LogManager.GetLogger(nameof(StringUtil));

    public static readonly char[] PowershellSingleQuotes =
        { '\'', '‘', '’', '‚', '‛' };

    public static Regex FileFilterMatch = new(@"^(\*\..+)$");

    public static Regex NTAccountRegex = new(
        @"^([a-z][ a-z0-9.-]+)\\(?![\x20.]+$)([^\\/""[\]:|<>+=;,?*@]+)$", RegexOptions.IgnoreCase);

    private static readonly string _validCookieDomainPattern =
        @"À-ÿ\p{L}\p{M}ÀàÂâÆæÇçÈèÉéÊêËëÎîÏïÔôŒœÙùÛûÜü«»€₣äÄöÖüÜß";

    private static readonly string _validCookieSafeCharacterPattern = @"!#%&'_""=`{}~\.\-\+\*\?\^\|\/\$";

    public static readonly string BaseEmailPattern =
        $"([\\w{_validCookieDomainPattern}{_validCookieSafeCharacterPattern}])+@{{1}}[\\w{_validCookieDomainPattern}]+([-.][\\w{_validCookieDomainPattern}]+)*\\.[\\w{_validCookieDomainPattern}]+([-.][\\w{_validCookieDomainPattern}]+)*";

    private static readonly string _emailPattern = $@"^{BaseEmailPattern}$";

    private static readonly string _emailPatternWithBrackets = $@"<{BaseEmailPattern}>";

    public static Regex EmailRegex = new(_emailPattern, RegexOptions.IgnoreCase);

    public static Regex ContainsEmailRegex = new(BaseEmailPattern, RegexOptions.IgnoreCase);

    public static Regex ContainsEmailWithBracketsRegex = new(_emailPatternWithBrackets, RegexOptions.IgnoreCase);

    public static Regex WebUrlRegex = new(@"(http|https)://([\w-]+\.)+[\w-]+(/[\w- ./?%&=]*)?",
        RegexOptions.Compiled | RegexOptions.Singleline);

    private static readonly Regex _normaizeHttpsLinksWithHyperlinkElementRegex =
        new(@"<https://(.)+?>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    private static readonly Regex InvalidXmlCharsRegex = new(
        @"(?<![\uD800-\uDBFF])[\uDC00-\uDFFF]|[\uD800-\uDBFF](?![\uDC00-\uDFFF])|[\x00-\x08\x0B\x0C\x0E-\x1F\x7F-\x9F\uFEFF\uFFFE\uFFFF]",
        RegexOptions.Compiled);

    private static readonly Regex _removeStyleElementsRegex = new(@"<style(.)+?/style>",
        RegexOptions.Singleline | RegexOptions.IgnoreCase);

    private static readonly Regex RemoveDoctypeElementRegex =
        new(@"<!DOCTYPE[^>[]*(\[[^]]*\])?>", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    private static readonly Regex RemoveOpeningAndClosingTagsRegex =
        new(@"<!--.+?-->", RegexOptions.Singleline | RegexOptions.IgnoreCase);

    private static readonly Regex ContainsOpeningAndClosingHtmlTagsRegex =
        new(@"<([a-zA-Z][a-zA-Z0-9]*)\b[^>]*>(.*?)</\1>");

    private static readonly Type StringType = typeof(string);

    private static readonly string[] StringsToReplaceWithoutTrailingFullStop =
    {
        "&nbsp;",
        "&NBSP;",
        "&QUOT;",
        "&quot;",
        "&raquo;",
        "&raquo;"
    };

    private static string[] _sizes = { " bytes", " KB", " MB", " GB", " TB", " PB" };

    public static bool IsValidNTAccount(string ntAccount)
    {
        if (string.IsNullOrEmpty(ntAccount))
        {
            return false;
        }

        return NTAccountRegex.IsMatch(ntAccount);
    }


    public static bool IsValidEmail(this string inputEmail)
    {
        return !string.IsNullOrWhiteSpace(inputEmail)
               && EmailRegex.IsMatch(inputEmail)
               && !inputEmail.StartsWith(".")
               && !inputEmail.EndsWith(".")
               && !inputEmail.Contains("..")
               && !inputEmail.Contains(".@")
               && !inputEmail.Contains("@.")
               && !inputEmail.Contains("@-"); // Per MS RFC, @- is not valid
    }

    public static bool ContainsValidEmail(string input)
    {
        if (!string.IsNullOrWhiteSpace(input))
        {
            var match = ContainsEmailRegex.Match(input);
            if (match.Success)
            {
                return match.Success
                       && !match.Value.StartsWith(".")
                       && !match.Value.EndsWith(".")
                       && !match.Value.Contains("..")
                       && !match.Value.Contains(".@")
                       && !match.Value.Contains("@.")
                       && !match.Value.Contains("@-"); // Per MS RFC, @- is not valid
            }
        }

        return false;
    }

    public static bool ContainsOpeningAndClosingHtmlTags(string input)
    {
        return !string.IsNullOrEmpty(input) && ContainsOpeningAndClosingHtmlTagsRegex.IsMatch(input);
    }

    public static bool ContainsValidBracketedEmail(string input, out string output)
    {
        output = null;
        var found = false;
        if (!string.IsNullOrWhiteSpace(input))
        {
            var match = ContainsEmailWithBracketsRegex.Match(input);
            if (match.Success)
            {
                found = match.Success
                           && !match.Value.StartsWith("<.")
                           && !match.Value.EndsWith(".>")
                           && !match.Value.Contains("..")
                           && !match.Value.Contains(".@")
                           && !match.Value.Contains("@.")
                           && !match.Value.Contains("@-"); // Per MS RFC, @- is not valid
                if (found)
                {
                    output = match.Value;
                }
            }
        }

        return found;
    }

    public static bool IsValidWebUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        return WebUrlRegex.IsMatch(url);
    }
    
    public static bool IsValidUrl(string url)
    { 
        return Uri.TryCreate(url, UriKind.Absolute, out var uriResult) 
               && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps); 
    } 
     
    public static bool IsValidHttpsUrl(string url) 
    { 
        return Uri.TryCreate(url, UriKind.Absolute, out var uriResult) 
               && uriResult.Scheme == Uri.UriSchemeHttps; 
    } 

    public static string GetEmailNamePart(string emailAddress)
    {
        return GetEmailNamePart(emailAddress, out var hadDomainPart);
    }

    public static string GetEmailNamePart(string emailAddress, out bool hadDomainPart)
    {
        if (emailAddress.IndexOf("@") == -1)
        {
            hadDomainPart = false;
            return emailAddress;
        }

        hadDomainPart = true;
        return emailAddress.Substring(0, emailAddress.IndexOf("@"));
    }

    public static string GetEmailDomainPart(string emailAddress)
    {
        return GetEmailDomainPart(emailAddress, out var hadDomainPart);
    }

    public static string GetEmailDomainPart(string emailAddress, out bool hadDomainPart)
    {
        // If no @ just return, can't split (eg a partial email address)
        if (emailAddress == null || emailAddress.IndexOf("@") == -1)
        {
            hadDomainPart = false;
            return emailAddress;
        }

        hadDomainPart = true;
        return emailAddress.Substring(emailAddress.IndexOf("@") + 1);
    }

    public static string ExtractEmailAddress(string str)
    {
        return ExtractEmailAddress(str, false);
    }

    public static string ExtractEmailAddress(string str, bool keepCase)
    {
        if (str == null)
        {
            return string.Empty;
        }

        if (!keepCase)
        {
            str = str.ToLowerInvariant();
        }

        var matches = Regex.Matches(str, @"['a-z0-9._-]+@[a-z0-9._-]+", RegexOptions.IgnoreCase);

        if (matches.Count > 0)
        {
            return matches[0].Value;
        }

        return null;
    }

    public static string StripAttendeeStatusFromRecipient(string email)
    {
        return Regex.Replace(email ?? string.Empty, @"^(.*)\:\d+$", @"$1");
    }

    public static int ExtractTimeMins(string timeString)
    {
        if (timeString == null)
        {
            return int.MaxValue;
        }

        var matches = Regex.Matches(timeString, @"[0-9]+[W|H|M|S|D]", RegexOptions.IgnoreCase);
        if (matches.Count > 0)
        {
            var qualifier = matches[0].Value.Substring(matches[0].Value.Length - 1).ToUpperInvariant();
            var timeInt = int.MaxValue;

            matches = Regex.Matches(timeString, "[0-9]+", RegexOptions.IgnoreCase);
            if (matches.Count > 0)
            {
                timeInt = int.Parse(matches[0].Value);
            }

            if (qualifier.Equals("M"))
            {
                return timeInt;
            }

            if (qualifier.Equals("S"))
            {
                return 0;
            }

            if (qualifier.Equals("H"))
            {
                return 60 * timeInt;
            }

            if (qualifier.Equals("D"))
            {
                return 60 * 24 * timeInt;
            }

            if (qualifier.Equals("W"))
            {
                return 60 * 24 * 7 * timeInt;
            }
        }

        return int.MaxValue;
    }

    public static string EncStr(string inputText, string keyStr)
    {
        return EncryptionUtils.EncStr(inputText, keyStr);
    }

    public static byte[] En(byte[] ba, string keyStr)
    {
        return EncryptionUtils.En(ba, keyStr);
    }

    public static string DeStr(string inputText)
    {
        return EncryptionUtils.DeStr(inputText);
    }

    public static string DeStr(string inputText, string keyStr)
    {
        return EncryptionUtils.DeStr(inputText, keyStr);
    }

    public static byte[] De(byte[] ba, string keyStr)
    {
        return EncryptionUtils.De(ba, keyStr);
    }

    public static string MD5(string input, bool upper = false)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        var result = ByteArrayToString(md5.ComputeHash(System.Text.Encoding.ASCII.GetBytes(input)));
        return upper ? result.ToUpper() : result;
    }

    public static string MD5(byte[] input, int offset, int count, bool upper = false)
    {
        using var md5 = System.Security.Cryptography.MD5.Create();
        var result = ByteArrayToString(md5.ComputeHash(input, offset, count));

        return upper ? result.ToUpper() : result;
    }

    public static string SHA1(this string input)
    {
        using var sha1 = System.Security.Cryptography.SHA1.Create();
        return ByteArrayToString(sha1.ComputeHash(Encoding.UTF8.GetBytes(input)));
    }

    public static byte[] SHA1Bytes(string input)
    {
        using var sha1 = System.Security.Cryptography.SHA1.Create();
        return sha1.ComputeHash(Encoding.UTF8.GetBytes(input));
    }

    public static byte[] SHA256(string input)
    {
        using var sha256 = System.Security.Cryptography.SHA256.Create();
        return sha256.ComputeHash(Encoding.UTF8.GetBytes(input));
    }

    public static byte[] SHA512(string input)
    {
        using var sha512 = System.Security.Cryptography.SHA512.Create();
        return sha512.ComputeHash(Encoding.UTF8.GetBytes(input));
    }

    /// <summary>
    /// Gets a SHA256 hash of the specified value
    /// </summary>
    /// <param name="input">The value to hash</param>
    public static string SHA256Hex(string input)
    {
        ThrowIf.Argument.IsNull(input, nameof(input));
        return ToHexString(SHA256(input)).ToLowerInvariant();
    }

    /// <summary>
    /// Gets an 8 character Fingerprint string of the specified value
    /// </summary>
    /// <param name="input">The value to hash</param>
    public static string Fingerprint(string input)
    {
        ThrowIf.Argument.IsNull(input, nameof(input));
        return SHA256Hex(input)[..8];
    }

    public static long SpookyHash64(string str)
    {
        return SpookyHasher.SpookyHash64(str);
    }

    public static int SpookyHash32(string str)
    {
        return SpookyHasher.SpookyHash32(str);
    }

    public static byte[] StringToByteArray(string hex)
    {
        var numChars = hex.Length;
        var bytes = new byte[numChars / 2];
        for (var i = 0; i < numChars; i += 2)
        {
            bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
        }

        return bytes;
    }

    public static string ByteArrayToString(byte[] ba)
    {
        var hex = new StringBuilder(ba.Length * 2);
        foreach (var b in ba)
        {
            hex.Append(b.ToString("x2"));
        }

        return hex.ToString();
    }

    # region General Parsing Code 

    public static XmlReader GetReader(string response)
    {
        if (response == null)
        {
            return null;
        }

        return XmlReader.Create(new StringReader(response), new XmlReaderSettings
        {
            ConformanceLevel = ConformanceLevel.Fragment,
            XmlResolver = null,
            IgnoreWhitespace = true,
            CheckCharacters = false
        });
    }

    public static string GetElementValue(string value, string name)
    {
        using (var reader = GetReader(value))
        {
            reader.MoveToContent();
            do
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(name))
                {
                    var textContent = reader.ReadElementContentAsString();
                    if (!string.IsNullOrEmpty(textContent))
                    {
                        textContent = textContent.Trim();
                    }

                    return textContent;
                }
            } while (reader.Read());
        }

        return string.Empty;
    }

    public static string GetElementXml(string value, string name)
    {
        using (var reader = GetReader(value))
        {
            reader.MoveToContent();
            do
            {
                if (reader.NodeType == XmlNodeType.Element && reader.Name.Equals(name))
                {
                    return reader.ReadOuterXml();
                }
            } while (reader.Read());
        }

        return string.Empty;
    }

    public static List<string> GetElementXmlMultiple(string value, string name)
    {
        using (var reader = GetReader(value))
        {
            reader.MoveToContent();
            var elements = new List<string>();
            do
            {
                if (reader.NodeType != XmlNodeType.Element)
                {
                    continue;
                }

                while (reader.Name.Equals(name))
                {
                    var outerXml = reader.ReadOuterXml();
                    elements.Add(outerXml);
                }
            } while (reader.Read());

            return elements;
        }
    }

    public static string GetWebExceptionResponse(Exception ex)
    {
        var webEx = ex as WebException;
        if (webEx != null)
        {
            try
            {
                if (webEx.Response != null)
                {
                    var sr = new StreamReader(webEx.Response.GetResponseStream());
                    if (sr != null)
                    {
                        return sr.ReadToEnd();
                    }
                }
            }
            catch (Exception)
            {
                // Ignore
            }
        }

        return string.Empty;
    }

    # endregion

    #region Email

    public static bool TryReplaceEndString(ref string str, string stringToReplace, string replacementString, bool caseSensitive = false)
    {
        if (string.IsNullOrEmpty(str))
        {
            return false;
        }

        var comparisonType = caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase;

        if (!str.EndsWith(stringToReplace, comparisonType))
        {
            return false;
        }

        var index = str.LastIndexOf(stringToReplace, comparisonType);
        if (index < 0)
        {
            return false;
        }

        str = str.Remove(index) + replacementString;
        return true;
    }

    public static void ReplaceEndStrings(List<NameValueStringPair> pairs, ref string str)
    {
        if (string.IsNullOrEmpty(str) || pairs == null || pairs.Count == 0)
        {
            return;
        }

        var domainPart = GetEmailDomainPart(str, out _);

        foreach (var pair in pairs)
        {
            if (pair == null || string.IsNullOrEmpty(pair.Name) || string.IsNullOrEmpty(pair.Value))
            {
                continue;
            }

            if (!pair.Name.Equals(domainPart, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            str = str.Substring(0, str.Length - domainPart.Length);
            str = str + pair.Value;
            break;
        }
    }

    public static bool ReplaceExactMatch(List<NameValueStringPair> pairs, ref string str)
    {
        if (string.IsNullOrEmpty(str) || pairs == null || pairs.Count == 0)
        {
            return false;
        }

        foreach (var pair in pairs)
        {
            if (pair == null || string.IsNullOrEmpty(pair.Name) || string.IsNullOrEmpty(pair.Value))
            {
                continue;
            }

            if (!pair.Name.Equals(str, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            str = pair.Value;
            return true;
        }

        return false;
    }

    public static bool ReplaceExactMatch(Dictionary<string, string> pairs, ref string str)
    {
        if (!string.IsNullOrEmpty(str) && pairs != null && pairs.Count > 0)
        {
            var key = str.ToLowerInvariant();

            if (pairs.ContainsKey(key))
            {
                str = pairs[key];
                return true;
            }
        }
        
        return false;
    }

    public static bool ReplaceUserStrings(Dictionary<string, string> pairs, ref string str)
    {
        if (!string.IsNullOrEmpty(str) && pairs != null && pairs.Count > 0)
        {
            var key = str.ToLowerInvariant();

            // handle full address case, key is a complete email address
            bool found;
            bool changed;
            var domainPart = GetEmailDomainPart(key, out var hadDomainPart);
            changed = CheckAndGetValue(pairs, key, domainPart, hadDomainPart, ref str, out found);

            // handle partial key (name part only), uses domain of orig email
            if (!found && !changed)
            {
                var partKey = GetEmailNamePart(key);
                // only do match test if we actually split (this is a bit better than the string compare option in both readability and performance I think, we only actually need to know if we split or not)
                if (!partKey.Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    changed = CheckAndGetValue(pairs, partKey, domainPart, hadDomainPart, ref str, out found);
                }
            }

            return changed;
        }

        return false;
    }

    private static bool CheckAndGetValue(Dictionary<string, string> pairs, string key, string domainPart, bool hadDomainPart, ref string str, out bool found)
    {
        found = false;
        if (pairs.ContainsKey(key))
        {
            found = true;
            var dictValue = pairs[key];
            if (IsValidEmail(dictValue))
            {
                str = dictValue;
            }
            else if (hadDomainPart)
            {
                str = dictValue + "@" + domainPart;
            }
            else
            {
                str = dictValue;
            }

            return !key.Equals(str, StringComparison.OrdinalIgnoreCase);
        }

        return false;
    }

    public static string GetFormattedImapErrorMessage(string message)
    {
        try
        {
            if (string.IsNullOrEmpty(message))
            {
                return "Unknown";
            }

            var output = new StringBuilder();
            string trim;
             
            var sep = "";

            // Clean up and format message
            foreach (var line in message.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                trim = line.Trim();
                if (trim.StartsWith("ChilkatLog")
                    || trim.StartsWith("DllDate")
                    || trim.StartsWith("UnlockPrefix")
                    || trim.StartsWith("Username")
                    || trim.StartsWith("Component"))
                {
                    continue;
                }

                if (output.Length > 0)
                {
                    if (output[^1] != ':')
                    {
                        output.Append(sep);
                    }
                    else
                    {
                        output.Append(' ');
                    }
                }

                output.Append(trim);
                sep = ", ";
            }

            return output.ToString().Replace("Chilkat", "");
        }
        catch
        {
            return message;
        }
    }

    # endregion

    # region Mime

    // Get mime type from a file path.
    public static string GetMimeTypeFromFilePath(string filePath)
    {
        if (!File.Exists(filePath))
        {
            throw new ArgumentException("File does not exist");
        }

        var fileInfo = new FileInfo(filePath);
        return GetMimeTypeFromExtension(fileInfo.Extension.ToLower());
    }

    public static bool IsWellKnownExtension(string ext)
    {
        if (string.IsNullOrEmpty(ext))
        {
            return false;
        }

        ext = ext.ToLowerInvariant();

        if (ext == ".js")
        {
            return true;
        }

        if (ext == ".msi")
        {
            return true;
        }

        if (!string.IsNullOrEmpty(MimeTypeLookup.GetMimeTypeForExtension(ext)))
        {
            return true;
        }

        return false;
    }

    public static string GetMimeTypeFromExtension(this string ext)
    {
        ext = ext.ToLowerInvariant();

        if (ext == ".js")
        {
            return "application/octet-stream";
        }

        if (ext == ".msi")
        {
            return "application/octet-stream";
        }

        var mimeType = MimeTypeLookup.GetMimeTypeForExtension(ext);
        if (!string.IsNullOrEmpty(mimeType))
        {
            return mimeType;
        }

        return "application/octet-stream";
    }

    public static string GetExtensionFromMimeType(string mimeType)
    {
        return MimeTypeLookup.GetExtensionForMimeType(mimeType.ToLowerInvariant());
    }

    # endregion

    public static string GetListString(List<string> list)
    {
        return GetListString(list, ", ");
    }


    public static string GetListString(IEnumerable<string> list, string delim)
    {
        if (list == null)
        {
            return string.Empty;
        }

        return string.Join(delim, list);
    }

    public static string GetListString(List<NameValueStringPair> list)
    {
        if (list == null || list.Count == 0)
        {
            return string.Empty;
        }

        var output = new StringBuilder();
        var sep = "";

        foreach (var pair in list)
        {
            output.Append(sep);
            output.Append($"{pair.Name}:{pair.Value}");
            sep = ", ";
        }

        return output.ToString();
    }

    public static string GetTagOrMd5(string tag)
    {
        if (tag.Length <= 255)
        {
            return tag;
        }

        return MD5(tag);
    }

    public static NameValueCollection GetMessageHeaderCollection(string messageHeaders, bool preserveNewLines = false)
    {
        try
        {
            var collection = new NameValueCollection();

            var lines = Regex.Split(messageHeaders, "\r\n");

            var name = string.Empty;

            var sb = new StringBuilder();

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                if (char.IsWhiteSpace(line[0]))
                {
                    if (preserveNewLines)
                    {
                        sb.Append("\r\n");
                    }

                    sb.Append(line);
                    continue;
                }

                if (!string.IsNullOrEmpty(name) && sb.Length > 0)
                {
                    collection.Add(name, sb.ToString());
                    name = string.Empty;
                    sb.Clear();
                }

                var index = line.IndexOf(':');
                if (index != -1)
                {
                    name = line.Substring(0, index);
                    if (line.Length > index + 1)
                    {
                        sb.Append(line.Substring(index + 1).TrimStart(' '));
                    }
                }
            }

            if (!string.IsNullOrEmpty(name) && sb.Length > 0)
            {
                collection.Add(name, sb.ToString());
            }

            return collection;
        }
        catch (Exception)
        {
            // Swallow
            return new NameValueCollection();
        }
    }
    public static Dictionary<string, string> GetMessageHeaderList(string messageHeaders)
    {
        try
        {
            var collection = new Dictionary<string, string>();

            var lines = Regex.Split(messageHeaders, "\r\n");

            var name = string.Empty;
            var value = string.Empty;

            foreach (var line in lines)
            {
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                if (line.StartsWith(" ") || line.StartsWith("\t"))
                {
                    value += line;
                    continue;
                }

                if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value))
                {
                    if (!collection.ContainsKey(name))
                    {
                        collection[name] = value;
                    }

                    name = string.Empty;
                    value = string.Empty;
                }

                var index = line.IndexOf(':');
                if (index != -1)
                {
                    name = line.Substring(0, index);
                    if (line.Length > index + 1)
                    {
                        value = line.Substring(index + 1).TrimStart(' ');
                    }
                }
            }

            if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(value) && !collection.ContainsKey(name))
            {
                collection[name] = value;
            }

            return collection;
        }
        catch (Exception)
        {
            // Swallow
            return new Dictionary<string, string>();
        }
    }

    public static string DecodeQuotedPrintable(string input, string targetCharset, List<KeyValuePair<string, string>> replacementPairs)
    {
        string output = null;

        var regex = new Regex(@"=\?.*\?Q\?", RegexOptions.IgnoreCase);
        foreach (Match match in regex.Matches(input))
        {
            // =?iso-8859-1?Q?=A0_13kg_=28=80200=2C2013=29_=E2=80=98Bear=E2=80=99?=
            targetCharset = match.Groups[0].Value.Replace("=?", "").Replace("?Q?", "");
            input = input.Replace(match.Groups[0].Value, "").Replace("?=", "");
        }

        // handle utf-8 enc
        regex = new Regex(@"=\?utf-8\?B\?(.*?)\?=", RegexOptions.IgnoreCase);

        {
            var matches = regex.Matches(input);
            if (matches.Count > 0)
            {
                targetCharset = "utf-8";
                foreach (Match match in matches)
                {
                    var bytes = Convert.FromBase64String(match.Groups[1].Value);

                    var label = Encoding.UTF8.GetString(bytes);
                    input = input.Replace(match.Groups[0].Value, label);
                }

                output = input
                    .ReplaceWithComparisonType("=\r\n", "", StringComparison.OrdinalIgnoreCase)
                    .ReplaceWithComparisonType("=\n", "", StringComparison.OrdinalIgnoreCase);
            }
            else
            {
                input = input
                    .ReplaceWithComparisonType("=\r\n", "", StringComparison.OrdinalIgnoreCase)
                    .ReplaceWithComparisonType("=\n", "", StringComparison.OrdinalIgnoreCase);

                if (replacementPairs != null)
                {
                    foreach (var pair in replacementPairs)
                    {
                        input = input.ReplaceWithComparisonType(pair.Key, pair.Value, StringComparison.OrdinalIgnoreCase);
                    }
                }

                var i = 0;
                var bytes = new List<byte>();

                while (i < input.Length)
                {
                    if (input[i] == '=')
                    {
                        var b = Convert.ToByte(Convert.ToInt32(input.Substring(i + 1, 2), 16));
                        bytes.Add(b);
                        i += 3;
                    }
                    else
                    {
                        bytes.Add((byte)input[i]);
                        i++;
                    }
                }

                if (string.IsNullOrEmpty(targetCharset))
                {
                    output = Encoding.UTF8.GetString(bytes.ToArray());
                }
                else
                {
                    output = Encoding.GetEncoding(targetCharset).GetString(bytes.ToArray());
                }
            }

            return output;
        }
    }

    public static string CleanFileName(string fileName)
    {
        if (string.IsNullOrEmpty(fileName))
        {
            return string.Empty;
        }

        // First, remove any invalid filename chars
        return Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => 
            current.Replace(c.ToString(), string.Empty));
    }

    public static string GetExtensionSafe(this string fileName)
    {
        return Path.GetExtension(CleanFileName(fileName));
    }

    public static string GetExtensionDirect(string fileName)
    {
        if (fileName == null)
        {
            return null;
        }

        var index = fileName.LastIndexOf('.');
        if (index != -1)
        {
            return fileName.Substring(index);
        }

        return string.Empty;
    }
    /// <summary>
    /// Converts each character of a string/char[] to its 16-bit Hex representation
    /// </summary>
    /// <param name="str">The string to convert</param>
    /// <param name="padding">Each character representation will be padded with zeroes until at least this many characters</param>
    public static string ConvertToHex(string str, int padding = 4)
    {
        StringBuilder sb = new StringBuilder();
        foreach (var c in str)
        {
            int charCode = c;
            sb.Append(string.Format("{0:x2}", (uint)System.Convert.ToUInt16(charCode.ToString())).PadRight(padding, '0'));
        }

        return sb.ToString();
    }

    # region Hex

    /// <summary>
    /// Converts a hex string into a byte array instance
    /// </summary>
    /// <param name="hexStr">A string instance hex representation of binary data</param>
    /// <returns></returns>
    public static byte[] HexStringToByteArray(string hexStr)
    {
        var bytes = new byte[hexStr.Length / 2];
        var j = 0;
        for (var i = 0; i < hexStr.Length; i += 2)
        {
            bytes[j] = (byte)(hexVals[char.ToUpper(hexStr[i]) - '0'] << 4);
            bytes[j] |= (byte)hexVals[char.ToUpper(hexStr[i + 1]) - '0'];
            j++;
        }

        return bytes;
    }

    public static string ToHexString(byte[] bytes)
    {
        var hexString = new StringBuilder();
        foreach (var data in bytes)
        {
            hexString.Append(data.ToString("X2"));
        }

        return hexString.ToString();
    }

    # endregion

    #region MIME Encoding

    public static string ConcatLines(params string[] values)
    {
        var sb = new StringBuilder();

        foreach (var value in values)
        {
            if (!string.IsNullOrEmpty(value))
            {
                sb.AppendWindowsEndOfLine(value);
            }
        }

        return sb.ToString();
    }

    public static List<string> SplitQuoted(string stringToSplit, params char[] delimiters)
    {
        var result = new List<string>();

        var insideQuote = false;
        var output = new StringBuilder();

        for (var i = 0; i < stringToSplit.Length; i++)
        {
            var chr = stringToSplit[i];
            if (chr == '"')
            {
                insideQuote = !insideQuote;
                // Quoting does not go to output
            }
            else if (delimiters.Contains(chr) && !insideQuote)
            {
                var word = output.ToString().Trim();
                if (word != "")
                {
                    result.Add(word);
                }

                output = new StringBuilder();
                continue;
            }
            else
            {
                output.Append(chr);
            }
        }

        var lastWord = output.ToString().Trim();
        if (lastWord != "")
        {
            result.Add(lastWord);
        }

        return result;
    }
    # endregion

    # region HTML Stripping 

    public static bool IsHTML(string html)
    {
        if (string.IsNullOrWhiteSpace(html))
        {
            return false;
        }

        return Regex.IsMatch(html, "<[^>]+>");
    }

    public static string StripHtml(string html, List<string> tagsToKeep = null)
    {
        // Exit early if the string is null or empty
        if (string.IsNullOrWhiteSpace(html) || !IsHTML(html))
        {
            return html;
        }

        // Use StringBuilder for better performance with replace operations
        // later removed some of the carriage returns to match the strip html agility
        var htmlCR = new StringBuilder(html);
        htmlCR.Replace("\r\n", string.Empty)
            .Replace("\r", string.Empty)
            .Replace("\n", string.Empty);

        // Replace paragraph tags with a carriage return
        var strippedHtml = Regex.Replace(htmlCR.ToString(), "<p[^>]*>", "\r\n");
        strippedHtml = Regex.Replace(strippedHtml, "</p>", "");

        // Replace <br> with a carriage return
        strippedHtml = Regex.Replace(strippedHtml, "<br[^>]*>", "\r\n");
        strippedHtml = Regex.Replace(strippedHtml, "<div[^>]*>", "\r\n");
        strippedHtml = Regex.Replace(strippedHtml, "</div>", "\r\n");

        // Replace headings with carriage returns
        strippedHtml = Regex.Replace(strippedHtml, "<h[1-6][^>]*>", "\r\n");
        strippedHtml = Regex.Replace(strippedHtml, "</h[1-6]>", "\r\n");

        // List of tags allowed to be kept
        if (tagsToKeep != null && tagsToKeep.Any())
        {
            // Construct a regex pattern that matches the tags we need to keep, opening or closing, as follows: <(?!/?tag1\b|/?tag2\b...)[^>]+>
            var tagKeepPart = string.Join("|", tagsToKeep.Select(tag => $"/?{Regex.Escape(tag)}\\b"));

            // Now let us use it to remove the tags which shouldn't be kept. Java tags are an issue since they can have NO SPACE: <HTML><HEAD><SCRIPT>
            var pattern = @"<(?!" + tagKeepPart + @")[^>]+>";
            strippedHtml = Regex.Replace(strippedHtml, pattern, string.Empty);
        }
        else
        {
            // For all other tags, just remove them without breaking up sentences. Note: Attributes can contain the closing character
            strippedHtml = Regex.Replace(strippedHtml, @"<[^>]+>", string.Empty);
        }

        // Decode HTML entities
        strippedHtml = System.Net.WebUtility.HtmlDecode(strippedHtml);

        // Remove multiple consecutive line breaks
        strippedHtml = Regex.Replace(strippedHtml, @"\r\n{2,}", "\r\n").Trim();

        return strippedHtml;
    }

    public static string StringEncodeHTMLBrackets(string html)
    {
        var sb = new StringBuilder();
        foreach (var c in html)
        {
            switch (c)
            {
                case '<':
                    sb.Append("&lt;");
                    break;
                case '>':
                    sb.Append("&gt;");
                    break;
                default:
                    sb.Append(c);
                    break;
            }
        }

        return sb.ToString();
    }

    public static string NormalizeHttpsLinksWithHyperlinkElement(string html)
    {
        // While Exchange strips this type of content, Modern policies do not.. so we normalize it.
        // can afford the non compiled regex as it's only done for sync (not live) (I'm being lazy, Compiled, Singleline, Ignore 
        if (!string.IsNullOrEmpty(html))
        {
            html = _normaizeHttpsLinksWithHyperlinkElementRegex.Replace(html,
                i =>
                {
                    // Only grab/return valid, closing hyperlinks as it is OR hidden urls within html
                    var cleanValue = i?.Value.Trim('<', '>').Replace(Environment.NewLine, string.Empty);
                    return $" <a href=\"{cleanValue}\">{cleanValue}</a> ";
                });
        }

        return html;
    }

    public static string StripHtmlAgility(string html, bool normalizeHttpsLinks = false)
    {
        try
        {
            var doc = new HtmlAgilityPack.HtmlDocument();

            // remove style element definitions as the innerText doesn't strip it
            html = _removeStyleElementsRegex.Replace(html, string.Empty);
            html = RemoveDoctypeElementRegex.Replace(html, string.Empty);
            html = RemoveOpeningAndClosingTagsRegex.Replace(html, string.Empty);

            if (normalizeHttpsLinks)
            {
                // While Exchange strips this type of content, Modern policies do not.. so we normalize it.
                // can afford the non compiled regex as it's only done for sync (not live) (I'm being lazy, Compiled, Singleline, Ignore case
                html = _normaizeHttpsLinksWithHyperlinkElementRegex.Replace(html,
                    i =>
                    {
                        // Only grab/return valid, closing hyperlinks as it is OR hidden urls within html
                        return " " + i?.Value?.Trim('<', '>').Replace(Environment.NewLine, string.Empty) + " ";
                    });
            }

            doc.LoadHtml(html);

            var decodedValue = ConvertHtmlNode(doc.DocumentNode);

            return string.IsNullOrEmpty(decodedValue) ? string.Empty : decodedValue.Trim();
        }
        catch (Exception)
        {
            return StripHtml(html);
        }
    }

    private static string Decode(string html)
    {
        try
        {
            return HtmlAgilityPack.HtmlEntity.DeEntitize(html);
        }
        catch
        {
            return html;
        }
    }

    // Recursively converts a html node into its string representation.
    // e,g, <span class="inline-attachment-element inline-attachment"
    //data-name="Screen Shot 2016-08-10 at 18.49.15.png" data-name="2016-08-10 18-49-15.png"
    //data-size="55511"
    //contenteditable="false"><img src="cid:ii_iswmxcig0" alt="Screen Shot 2016-08-10 at 18.49.15"
    //style="width: 100px; height: 100px;"></span>
    // will be converted to
    // Screen Shot 2016-08-10 at 18.49.15
    private static string ConvertHtmlNode(HtmlAgilityPack.HtmlNode node)
    {
        // recursively get inner text values.
        if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Text)
        {
            var text = node as HtmlAgilityPack.HtmlTextNode;
            return Decode(text.Text);
        }
        else if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Comment)
        {
            var text = node as HtmlAgilityPack.HtmlCommentNode;
            return Decode(text.Comment);
        }
        else if (node.NodeType == HtmlAgilityPack.HtmlNodeType.Element
                 && "a".Equals(node.Name, StringComparison.OrdinalIgnoreCase))
        {
            // If anchor, display inner text aswell as url within the brackets on the html,
            // unless the url and inner text are identical
            var innerText = node.InnerText;

            if (node.HasAttributes)
            {
                var attribute = node.Attributes.FirstOrDefault(i => "href".Equals(i.Name, StringComparison.OrdinalIgnoreCase));
                if (attribute != null && !string.IsNullOrEmpty(attribute.Value))
                {
                    var cleanHrefValue = attribute.Value.Trim('\\', '"', '\t', ' ');
                    if (cleanHrefValue.Length > 0)
                    {
                        if (!cleanHrefValue.Equals(innerText?.Trim(), StringComparison.OrdinalIgnoreCase))
                        {
                            innerText = string.IsNullOrEmpty(innerText) ? cleanHrefValue : innerText + " " + cleanHrefValue;
                        }
                    }
                }
            }
            
            return innerText;
        }
        else if (!node.HasChildNodes)
        {
            if ("br".Equals(node.Name, StringComparison.OrdinalIgnoreCase))
            {
                return Environment.NewLine;
            }
            
            return string.Empty;
        }
        else
        {
            string childValue = null;

            foreach (var childNode in node.ChildNodes)
            {
                var value = ConvertHtmlNode(childNode);

                if (!string.IsNullOrEmpty(value) && !value.StartsWith(Environment.NewLine) && !value.StartsWith(' '))
                {
                    value = " " + value;
                }

                childValue += value;
            }

            return childValue;
        }
    }

    # endregion

    # region Exchange specific

    public static string[] GetValidExchangeCategories(string[] cats)
    {
        if (cats.Length == 0)
        {
            return cats;
        }

        var newCats = new List<string>();
        foreach (var category in cats)
        {
            newCats.Add(GetValidExchangeCategory(category));
        }

        return newCats.ToArray();
    }

    /// <summary>
    /// Replaces a commas with empty string. Exchange erroneously throws an 
    /// exception if we create a category name with a comma in it.
    /// </summary>
    /// <param name="validCat">Category name to replace dodgy commas in</param>
    /// <returns>The category name without commas</returns>
    public static string GetValidExchangeCategory(string validCat)
    {
        return validCat.Replace(",", "");
    }

    # endregion

    public static byte[] UrlSafeBase64Decode(string toDecode)
    {
        var incoming = toDecode
            .Replace('_', '/').Replace('-', '+');
        switch (toDecode.Length % 4)
        {
            case 2: incoming += "=="; break;
            case 3: incoming += "="; break;
        }

        return Convert.FromBase64String(incoming);
    }

    public static string UrlSafeBase64Encode(byte[] ba)
    {
        return Convert.ToBase64String(ba).Replace("=", string.Empty).Replace('+', '-').Replace('/', '_');
    }

    # region 格式化

    public static string NormalizeSpaces(string str)
    {
        if (!string.IsNullOrEmpty(str))
        {
            var words = str.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(" ", words);
        }

        return string.Empty;
    }

    public static string GetFormattedBytes(this long byteCount)
    {
        return GetBytesReadable(byteCount);
    }

    public static string GetBytesReadable(long i)
    {
        if (_sizes == null || !_sizes.Any())
        {
            return i.ToString();
        }

        double readable = i;
        var j = 0;

        while (readable >= 1024 && j < _sizes.Length - 1)
        {
            readable /= 1024;
            j++;
            if (j == _sizes.Length - 1)
            {
                break;
            }
        }

        if (j > 0)
        {
            return readable.ToString("#.00") + _sizes[j];
        }

        return readable + _sizes[j];
    }
    # endregion

    # region XML stuff

    public static string RemoveInvalidXmlChars(string text)
    {
        if (!string.IsNullOrEmpty(text))
        {
            // From xml spec valid chars: 
            // #x9 | #xA | #xD | [#x20-#xD7FF] | [#xE000-#xFFFD] | [#x10000-#x10FFFF] 
            // any Unicode character, excluding the surrogate blocks, FFFE, and FFFF. 
            return InvalidXmlCharsRegex.Replace(text, string.Empty);
        }

        return string.Empty;
    }

    # endregion
    
    # region XML encoding

    /// <summary>
    /// Encodes the XML special characters of a string as entities
    /// </summary>
    /// <param name="str">String to encode</param>
    /// <returns>String with its special characters replaced by entities</returns>
    public static string ReplaceXmlEntities(string str)
    {
        return str?.Replace("&", "&amp;")
            .Replace("<", "&lt;")
            .Replace(">", "&gt;")
            .Replace("'", "&apos;")
            .Replace("\"", "&quot;");
    }

    # endregion
    
    public static string GetDataLocation(string connectionString, DatabaseProvider databaseProvider = DatabaseProvider.NotSet)
    {
        if (databaseProvider == DatabaseProvider.PGSQL)
        {
            var pairs = connectionString.Split(';');
            foreach (var pair in pairs)
            {
                if (pair.StartsWith("host=", StringComparison.InvariantCultureIgnoreCase))
                {
                    return pair.Substring(5);
                }
            }
        }
        else
        {
            var pairs = connectionString.Split(';');
            foreach (var pair in pairs)
            {
                if (pair.StartsWith("data source=", StringComparison.InvariantCultureIgnoreCase))
                {
                    return pair.Substring(12);
                }

                if (pair.StartsWith("server=", StringComparison.InvariantCultureIgnoreCase))
                {
                    return pair.Substring(7);
                }
            }
        }

        return null;
    }
    
    /// <summary>
    /// Escapes a string to be used within a SQL expression to prevent SQL injection. No paramaters MUST be used
    /// as by nature of this method it implies it's used for more dynamic queries (as opposed to SQL binding/parameters)
    /// This is an attempt at a one-for-all system.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    public static string SqlEscape(object input)
    {
        if (input.GetType() != StringType)
        {
            return input.ToString();
        }

        return SqlEscape(input.ToString());
    }

    /// <summary>
    /// Escapes a string to be used within a SQL expression to prevent SQL injection. No paramaters MUST be used
    /// as by nature of this method it implies it's used for more dynamic queries (as opposed to SQL binding/parameters)
    /// This is an attempt at a one-for-all system.
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    private static string SqlEscape(string input)
    {
        if (string.IsNullOrEmpty(input))
        {
            return input;
        }

        return input.Replace("'", "''")
            .RegexReplace("-{2,}", "-") // get rid of multiple consecutive negative signs
            .RegexReplace("[*/]+", string.Empty) // get rid of comments
            // get rid of query/command starts after preceding white space or beginning of string
            .RegexReplace("(;|\\s)(exec|execute|select|insert|update|delete|create|alter|drop|rename|truncate|backup|restore)\\s", string.Empty, RegexOptions.IgnoreCase);
    }
    
    private static string RegexReplace(this string input, string matchPattern, string replacementPattern)
    {
        return Regex.Replace(input, matchPattern, replacementPattern);
    }
    
    private static string RegexReplace(this string input, string matchPattern, string replacementPattern, RegexOptions regexOptions)
    {
        return Regex.Replace(input, matchPattern, replacementPattern, regexOptions);
    }
    
    private static string AddStringAfterFooter(string input, string extraData)
    {
        var index = input.LastIndexOf("</div>", StringComparison.OrdinalIgnoreCase);

        if (index == -1)
        {
            // nowhere to put additional data into string so append it
            return input + extraData;
        }

        return input.Insert(index + "</div>".Length, extraData);
    }

    # region Body Modification

    public static string ModifyHtmlBody(string htmlBody, StringBuilder sb)
    {
        if (htmlBody.Contains("</body>"))
        {
            sb.Append("</body>");
            htmlBody = htmlBody.Replace("</body>", sb.ToString());
        }
        else if (htmlBody.Contains("</BODY>"))
        {
            sb.Append("</BODY>");
            htmlBody = htmlBody.Replace("</BODY>", sb.ToString());
        }
        else
        {
            htmlBody = AddStringAfterFooter(htmlBody, sb.ToString());
        }

        return htmlBody;
    }

    public static string GetHtmlBodyFromRtf(byte[] rtfBytes)
    {
        if (rtfBytes == null || rtfBytes.Length == 0)
        {
            return null;
        }

        try
        {
            var s = Encoding.UTF8.GetString(rtfBytes);
#if !WPF
            // WPF's RichTextBox is not available here: RtfPipe turns the RTF into HTML instead.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            return RtfPipe.Rtf.ToHtml(s);
#else

            var richTextBox = new System.Windows.Controls.RichTextBox();
            var textRange = new System.Windows.Documents.TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

            using (var rtfMemoryStream = new MemoryStream())
            {
                using (var writer = new StreamWriter(rtfMemoryStream))
                {
                    writer.Write(s);
                    writer.Flush();
                    rtfMemoryStream.Seek(0, SeekOrigin.Begin);

                    textRange.Load(rtfMemoryStream, System.Windows.DataFormats.Rtf);
                }
            }

            using (var memoryStream = new MemoryStream())
            {
                textRange = new System.Windows.Documents.TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);

                textRange.Save(memoryStream, System.Windows.DataFormats.Xaml);
                memoryStream.Seek(0, SeekOrigin.Begin);

                using (var memoryReader = new StreamReader(memoryStream))
                {
                    // Important note! SaveXamlToHtml encodes characters to html entities (lt and the & to make &lt and &amp when there are special chars like ***<****), they are rendered but if you want plaintext.. they need to be decoded again
                    return HtmlFromXamlConverter.ConvertXamlToHtml(memoryReader.ReadToEnd(), false);
                }
            }
#endif
        }
        catch (Exception ex)
        {
            _logger.Warn("Unable to obtain HTML body from RTF body. {ExMessage}", ex.Message);
        }

        return null;
    }

    public static string HashTooLongStringValue(string value)
    {
        if (!string.IsNullOrEmpty(value) && value.Length >= 450)
        {
            value = SHA1(value);
        }

        return value;
    }

    # endregion

    public static string StrFormatByteSizeCustom(double? bytes, int decimalPlaces)
    {
        return StrFormatByteSizeCustom(bytes.HasValue ? bytes.Value : 0, decimalPlaces);
    }

    
    public static string StrFormatByteSizeCustom(double bytes, int decimalPlaces)
    {
        const string bytesStr = "0 bytes";
        if (bytes <= 0)
        {
            return bytesStr;
        }

        //0.00
        string decimalPlacesString;
        string returnValue;
        try
        {
            decimalPlacesString = string.Empty;
            for (int i = 0; i < decimalPlaces; i++)
            {
                decimalPlacesString += "0";
            }
            if (!string.IsNullOrEmpty(decimalPlacesString))
            {
                decimalPlacesString = "." + decimalPlacesString;
            }

            var format = "{0:0" + decimalPlacesString + "} {1}";
            string[] suffix = { "bytes", "KB", "MB", "GB", "TB", "PB" };
            var e = Math.Floor(Math.Log(bytes) / Math.Log(1024));
            var val = bytes / Math.Pow(1024, Math.Floor(e));
            returnValue = string.Format(format, val, suffix[(int)e]);
        }
        catch
        {
            returnValue = bytesStr;
        }

        return returnValue;
    }

    public static string SanitiseUserId(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            return userId;
        }

        char[] invalidPathChars = {'/', '\\', '[', ']', '*', '<', '>', ':', '"', '|', '?'};
        var tokens = userId.Split(invalidPathChars);
        return string.Join("-", tokens);
    }

    public static string ReplaceNonASCIICharacters(string valueToCheck, string replaceWithValue)
    {
        // Regex that matches any character that is NOT in the ascii range
        var r = new Regex("[^\x00-\x7F]+");
        return r.Replace(valueToCheck, replaceWithValue);
    }

    /// <summary>
    /// Escapes the provided input so if it's used in a powershell command it doesn't cause breaking behaviour. 
    /// </summary>
    public static string EscapePs(string input, bool checkEmail = false)
    {
        if (checkEmail && !IsValidEmail(input))
        {
            return string.Empty;
        }
        
        StringBuilder sb = new StringBuilder(input);
        foreach (char illegalChar in PowershellSingleQuotes)
        {
            sb.Replace(illegalChar.ToString(), "''");
        }

        return sb.ToString();
    }

    /// <summary>
    /// Returns string truncated to specified length (so if "Hello World" will return "Hello")
    /// </summary>
    public static string Truncate(this string value, int maxLength)
    {
        if (string.IsNullOrEmpty(value))
        {
            return value;
        }

        if (value.Length > maxLength)
        {
            return value.Substring(0, maxLength);
        }

        return value;
    }

    /// <summary>
    /// Given a dictionary {a,b}, returns {b,a} removing collisions (eg a,b and c,b becomes b,a)
    /// </summary>
    /// <param name="items"></param>
    /// <returns></returns>
    public static Dictionary<string, string> ReverseDictionaryItemsAndRemoveDuplicates(Dictionary<string, string> items)
    {
        return items.GroupBy(i => i.Value).Where(i => i.Count() == 1).Select(i => i.FirstOrDefault()).ToDictionary(i => i.Value, i => i.Key);
    }

    public static string TrimFromEnd(this string input, string value)
    {
        if (!input.EndsWith(value))
        {
            return input;
        }

        return input.Remove(input.LastIndexOf(value));
    }

    /// <summary>
    /// Can it't be written to XML streams. An exception is thrown when it can't (\x01 is such an offending character, while V\x1 is not.. annoying
    /// </summary>
    public static bool IsXmlCompatibleString(string input)
    {
        if (!string.IsNullOrEmpty(input))
        {
            // For a list, see here http://www.w3.org/TR/2008/REC-xml-20081126/#charsets
            foreach (var c in input.ToCharArray())
            {
                if (!XmlConvert.IsXmlChar(c))
                {
                    return false;
                }
            }
        }

        return true;
    }

    public static bool EqualsWithNullHandling(string input, string compareWith)
    {
        return string.IsNullOrEmpty(input) ? string.IsNullOrEmpty(compareWith) : input.Equals(compareWith);
    }

    public static string StripXmlElement(string input, string elementName)
    {
        var openingTag = "<" + elementName;
        var closingTag = "</" + elementName + ">";
        var startIndex = input.IndexOf(openingTag, StringComparison.OrdinalIgnoreCase);

        while (startIndex > -1)
        {
            var endIndex = input.IndexOf(closingTag, startIndex, StringComparison.OrdinalIgnoreCase);
            if (endIndex > -1)
            {
                var pre = input.Substring(0, startIndex);
                var post = input.Substring(endIndex + closingTag.Length);
                input = pre + post;
            }
            else
            {
                break;
            }

            startIndex = input.IndexOf(openingTag, StringComparison.OrdinalIgnoreCase);
        }

        return input;
    }
    
    /// <summary>
    /// Escapes a given text according to SQL Standards
    /// </summary>
    /// <param name="input">Input plain text</param>
    /// <returns>Escaped text</returns>
    public static string EscapeText(string input)
    {
        return input?.Replace("'", "''");
    }

    public static string ApplyCustomConversions(string str, string[,] conversions)
    {
        if (string.IsNullOrEmpty(str))
        {
            return string.Empty;
        }

        if (conversions == null)
        {
            return str;
        }

        var output = str;
        for (var i = conversions.GetLength(0) - 1; i >= 0; i--)
        {
            if (!string.IsNullOrEmpty(conversions[i, 0]) && conversions[i, 1] != null)
            {
                output = output.Replace(conversions[i, 0], conversions[i, 1]);
            }
        }

        return output;
    }

    public static List<string> SplitString(string str, int maxLength)
    {
        var result = new List<string>();

        var length = 0;
        var sb = new StringBuilder();
        foreach (var c in str)
        {
            sb.Append(c);
            length++;

            if (length == maxLength)
            {
                result.Add(sb.ToString());
                sb.Clear();
                length = 0;
            }
        }

        if (sb.Length > 0)
        {
            result.Add(sb.ToString());
        }

        return result;
    }

    # region Html body handling

    public static string GetMimeTypeFromBase64String(string base64String)
    {
        if (string.IsNullOrWhiteSpace(base64String))
        {
            return string.Empty;
        }

        var startIndex = base64String.IndexOf("data:", StringComparison.Ordinal);
        var endIndex = base64String.IndexOf(";", StringComparison.Ordinal);

        if (startIndex == -1)
        {
            return string.Empty;
        }

        if (endIndex == -1)
        {
            return string.Empty;
        }

        if (endIndex < startIndex)
        {
            return string.Empty;
        }

        startIndex += 5;
        return base64String.Substring(startIndex, endIndex - startIndex);
    }

    public static string SafelyTruncateUtf16String(this string input, int maxLength)
    {
        if (string.IsNullOrEmpty(input) ||
            maxLength is <= 0 ||
            maxLength >= input.Length)
        {
            return input;
        }

        // if last character is high surrogate and next is low surrogate, back off by one.
        // e.g. "💩" = "\ud83d\udca9"
        if (char.IsHighSurrogate(input[maxLength - 1]) && char.IsLowSurrogate(input[maxLength]))
        {
            maxLength--;
        }        

        return input.Substring(0, maxLength);
    }

    # endregion
}
