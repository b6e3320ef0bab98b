/*
 * Prepares an Outlook MSG message and converts it to a MIME message. Content ids are wrapped in
 * angle brackets, two patterns are stripped from the RTF body, and an HTML body is built from the
 * cleaned RTF when none exists, all before the library conversion runs.
 */
using System;
using System.Text;
using Independentsoft.Msg;
using Independentsoft.Email.Mime;
using System.Text.RegularExpressions;
using MelveVia.Migrate.Common;

namespace MelveVia.Migrate.Migration.Core
{
    public static class MsgUtil
    {
        /// <summary>
        /// Removes text that follows a Content-Type header line up to the next
        /// Content-Transfer-Encoding; without Singleline the lazy middle group cannot cross a line
        /// break.
        /// </summary>
        private static readonly Regex _contentInlineRegex = new Regex(@"(Content-Type:[^\f\r\n]+\;\s\u002F?\u002F?\r\n)(.*?)(?=Content-Transfer-Encoding:)", RegexOptions.Compiled);
        private static readonly Regex _contentBinaryRegex = new Regex(@"(\{\u005C\u002a\u005C[^\f\r\n]+)(\u002a\u002f)(.*?)(?=\})", RegexOptions.Compiled);

        public static Independentsoft.Email.Mime.Message ConvertToMime(Independentsoft.Msg.Message ms)
        {
            if (ms.Attachments != null && ms.Attachments.Count > 0)
            {
                foreach (var attachment in ms.Attachments)
                {
                    if (!string.IsNullOrEmpty(attachment.ContentId))
                    {
                        // Each bracket is added independently, so "abc" becomes "<abc>" and "<abc"
                        // also becomes "<abc>".
                        if (!attachment.ContentId.StartsWith("<"))
                        {
                            attachment.ContentId = "<" + attachment.ContentId;
                        }
                        if (!attachment.ContentId.EndsWith(">"))
                        {
                            attachment.ContentId = attachment.ContentId + ">";
                        }
                    }
                }
            }
            if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                string rtfText = Encoding.UTF8.GetString(ms.BodyRtf);
                rtfText = _contentInlineRegex.Replace(rtfText, string.Empty);
                rtfText = _contentBinaryRegex.Replace(rtfText, string.Empty);
                ms.BodyRtf = Encoding.UTF8.GetBytes(rtfText);
            }
            // Runs after the cleanup, so any generated HTML comes from the stripped RTF rather
            // than the original bytes.
            if (String.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf is { Length: > 0 })
            {
                ms.BodyHtmlText = StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
            }
            return ms.ConvertToMimeMessage();
        }
    }
}
