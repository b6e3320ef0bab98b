/*
 * Prepares an Independentsoft MSG message and converts it to a MIME message, changing the input
 * object in place.
 */
using System.Text;
using System.Text.RegularExpressions;
using Independentsoft.Email.Mime;
using Independentsoft.Msg;

namespace MelveVia.Migrate.Migration.Core
{
    public static class MsgUtil
    {
        /// <summary>
        /// Matches an RTF control word: a backslash, letters, an optional signed number and one
        /// optional space, e.g. \fs20 followed by a space.
        /// </summary>
        private static readonly Regex ctrlwordpattern = new(@"\\[A-Za-z]+(\-?(\d+))?[ ]?", RegexOptions.Compiled);
        private static readonly Regex emptygrouppattern = new(@"{\s*}", RegexOptions.Compiled);

        public static Independentsoft.Email.Mime.Message ConvertToMime(Independentsoft.Msg.Message ms)
        {
            // Brackets are added only where missing, e.g. "img1" becomes "<img1>" while "<img1>"
            // is left as it is.
            if (ms.Attachments != null && ms.Attachments.Count > 0)
            {
                //attachment content ids must be enclosed in '<>'
                foreach (var attachment in ms.Attachments)
                {
                    if (!string.IsNullOrEmpty(attachment.ContentId))
                    {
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

            // The RTF bytes are read as UTF-8; control words are removed first, then the empty
            // groups such as "{ }" that this leaves behind.
            if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                var rtfText = Encoding.UTF8.GetString(ms.BodyRtf);
                rtfText = ctrlwordpattern.Replace(rtfText, string.Empty);
                rtfText = emptygrouppattern.Replace(rtfText, string.Empty);

                ms.BodyRtf = Encoding.UTF8.GetBytes(rtfText);
            }

            // HTML is derived only when none exists, and it is built from the stripped RTF rather
            // than the original.
            if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                ms.BodyHtmlText = MelveVia.Migrate.Common.StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
            }

            return ms.ConvertToMimeMessage();
        }
    }
}
