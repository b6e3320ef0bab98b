/*
 * Parses raw MIME bytes with Chilkat and extracts the plain-text or HTML body, an embedded
 * calendar body, or attachments. Every lookup walks the part tree depth-first and uses the first
 * match in part order. Body text is decoded according to the part's Content-Transfer-Encoding.
 * Quoted-printable decoding also applies the caller's replacement pairs through StringUtil.
 */
using Chilkat;
using MelveVia.Migrate.Common;
using System;
using System.Collections.Generic;
using System.Text;

namespace MelveVia.Migrate.Migration.Core;

public class MimeUtils
{
    /// <summary>
    /// One Chilkat global object is shared by every call, and its bundle unlock runs before each
    /// load.
    /// </summary>
    private static readonly Global _chilkatGlobal = new();
    
    public static string GetMimePlainText(byte[] mimeBytes, List<KeyValuePair<string, string>> replacementPairs)
    {
        return GetMimeContent(GetMimeObject(mimeBytes), MimeContentType.Text, replacementPairs);
    }

    public static string GetMimeHtml(byte[] mimeBytes, List<KeyValuePair<string, string>> replacementPairs)
    {
        return GetMimeContent(GetMimeObject(mimeBytes), MimeContentType.Html, replacementPairs);
    }

    /// <summary>
    /// Each call unlocks the Chilkat bundle before loading, so the bytes are parsed by an unlocked
    /// component. The result of LoadMimeBytes is not checked, and a Mime object is always returned.
    /// </summary>
    public static Mime GetMimeObject(byte[] mimeBytes)
    {
        var mime = new Mime();
        _chilkatGlobal.UnlockBundle("YOUR_CHILKAT_UNLOCK_CODE");
        mime.LoadMimeBytes(mimeBytes);
        return mime;
    }

    /// <summary>
    /// A part is returned only when it matches the requested type. Otherwise its children are
    /// searched in order, and the first non-empty result wins. For a multipart/alternative holding
    /// text/plain and then text/html, an HTML request skips the plain part, whose childless
    /// recursion yields null, and returns the HTML part.
    /// </summary>
    static string GetMimeContent(Mime mime, MimeContentType mimeContentType, List<KeyValuePair<string, string>> replacementPairs)
    {
        if (mime == null)
        {
            return null;
        }

        if (mimeContentType == MimeContentType.Text && mime.IsPlainText())
        {
            return GetContent(mime, replacementPairs);
        }

        if (mimeContentType == MimeContentType.Html && mime.IsHtml())
        {
            return GetContent(mime, replacementPairs);
        }

        for (var i = 0; i < mime.NumParts; i++)
        {
            var result = GetMimeContent(mime.GetPart(i), mimeContentType, replacementPairs);

            if (!string.IsNullOrEmpty(result))
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets the content from an appointment MIME
    /// </summary>
    public static string GetAppointmentContent(Mime mime)
    {
        // Only children are compared to text/calendar, never the part passed in. The comparison is
        // exact and case-sensitive. Each child is checked before its own subtree, so a calendar
        // found directly under the current part wins over one nested deeper.
        for (var i = 0; i < mime.NumParts; i++)
        {
            var p = mime.GetPart(i);

            if ("text/calendar".Equals(p.ContentType))
            {
                return p.GetBodyDecoded();
            }

            var result = GetAppointmentContent(p);

            if (result != null)
            {
                return result;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets attachments from the mime.  Recursively checks child Mime parts are well
    /// </summary>
    public static List<ItemAttachment> GetAttachments(Mime mime)
    {
        var output = new List<ItemAttachment>();

        // Each child adds its own attachment first and then the attachments found beneath it, so
        // the output follows depth-first part order.
        for (var i = 0; i < mime.NumParts; i++)
        {
            var p = mime.GetPart(i);

            // Only parts with a disposition of exactly "attachment" are taken. Inline parts are
            // skipped, and a part with no body is skipped too.
            if ("attachment".Equals(p.Disposition))
            {
                var name = p.GetHeaderFieldAttribute("Content-Disposition", "filename");
                var content = p.GetBodyBinary();

                if (content != null)
                {
                    output.Add(new ItemAttachment
                    {
                        Content = content,
                        FileName = string.IsNullOrEmpty(name)
                            ? "attachment"
                            : name,
                        IsInline = false
                    });
                }
            }

            var attachments = GetAttachments(p);

            if (attachments is { Count: > 0 })
            {
                output.AddRange(attachments);
            }
        }

        return output;
    }

    /// <summary>
    /// Content-Transfer-Encoding is read from this part's own headers. Encodings other than base64
    /// and quoted-printable, or a missing header, leave the body unchanged.
    /// </summary>
    private static string GetContent(Mime mime, List<KeyValuePair<string, string>> replacementPairs)
    {
        var content = mime.GetEntireBody();
        var encoding = mime.GetHeaderField("Content-Transfer-Encoding");

        if (!string.IsNullOrEmpty(encoding))
        {
            if (encoding.Equals("base64", StringComparison.InvariantCultureIgnoreCase))
            {
                // Base64 bodies are always decoded as UTF-8, whatever charset the part declares.
                // Malformed base64 throws FormatException to the caller.
                content = Encoding.UTF8.GetString(Convert.FromBase64String(content));
            }
            else if (encoding.Equals("quoted-printable", StringComparison.InvariantCultureIgnoreCase))
            {
                content = StringUtil.DecodeQuotedPrintable(content, null, replacementPairs);
            }
        }

        return content;
    }
}
