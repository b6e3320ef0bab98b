/*
 * Prepares an Outlook MSG message for conversion to MIME and then converts it. Attachment Content
 * IDs are normalised, style and script blocks are stripped from the RTF body, and an HTML body is
 * built from RTF when none exists. The input message is modified in place.
 */
using System;
using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Independentsoft.Email.Mbox;
using Independentsoft.Msg;
using Message = Independentsoft.Msg.Message;

namespace MelveVia.Migrate.Migration.Core
{
    public static class MsgUtil
    {
        private static readonly Regex StyleTagRegex = new Regex(@"<style[^>]*>[\s\S]*?</style>", RegexOptions.Compiled);
        private static readonly Regex ScriptTagRegex = new Regex(@"<script[^>]*>[\s\S]*?</script>", RegexOptions.Compiled);

        /// <summary>
        /// convert an Independentsoft.Msg.Message into an Independentsoft.Email.Mime.Message
        /// </summary>
        /// <param name="ms">an Independentsoft.Msg.Message</param>
        /// <returns>an Independentsoft.Email.Mime.Message</returns>
        public static Independentsoft.Email.Mime.Message ConvertToMime(Independentsoft.Msg.Message ms)
        {
            //deal with rogue Content ID begin/end chars on attachments
            if (ms.Attachments != null && ms.Attachments.Count > 0)
            {
                foreach (var a in ms.Attachments)
                {
                    if (!string.IsNullOrEmpty(a.ContentId)) {
                        // Each bracket is added separately: "img1" becomes "<img1>", and "<img1"
                        // also becomes "<img1>"; a null or empty ID is left alone.
                        if (!a.ContentId.StartsWith("<"))
                        {
                            a.ContentId = "<" + a.ContentId;
                        }

                        if (!a.ContentId.EndsWith(">"))
                        {
                            a.ContentId = a.ContentId + ">";
                        }
                    }
                }
            }

            //remove script and style tags from RTF
            if (ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                // The RTF bytes are treated as UTF-8 text; each non-greedy pattern removes every
                // style or script block on its own, from an opening tag to the nearest closing
                // tag, and matching is case-sensitive.
                var rtf = System.Text.Encoding.UTF8.GetString(ms.BodyRtf);
                rtf = StyleTagRegex.Replace(rtf, string.Empty);
                rtf = ScriptTagRegex.Replace(rtf, string.Empty);
                ms.BodyRtf = System.Text.Encoding.UTF8.GetBytes(rtf);
            }

            //create body HTML from RTF when body is empty
            if (string.IsNullOrEmpty(ms.BodyHtmlText) && ms.BodyRtf != null && ms.BodyRtf.Length > 0)
            {
                // Runs after the stripping step, so HTML built from RTF no longer holds the
                // removed blocks; an existing HTML body is kept as it is.
                ms.BodyHtmlText =
                    MelveVia.Migrate.Common.StringUtil.GetHtmlBodyFromRtf(ms.BodyRtf);
            }


            return ms.ConvertToMimeMessage();
        }
    }
}
