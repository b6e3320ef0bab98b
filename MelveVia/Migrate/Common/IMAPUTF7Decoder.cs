/*
 * Decodes IMAP modified UTF-7 mailbox names. Text outside "&...-" runs is copied unchanged, "&-"
 * becomes a literal '&', and every other run is rewritten as standard UTF-7 (a '+' prefix, with
 * ',' replaced by '/') and decoded with Encoding.UTF7. An '&' with no later '-' throws.
 */
using System;
using System.Text;

namespace MelveVia.Migrate.Common
{
    public class IMAPUTF7Decoder
    {
         
        /// <summary>
        /// See http://tools.ietf.org/html/rfc3501#section-5.1.3 for encoding details.
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string Decode(string text)
        {
            var total = 0;
            var idx = text.IndexOf('&');
            if (idx < 0) return text;

            var sb = new StringBuilder();

            while (idx >= 0)
            {
                sb.Append(text, total, idx - total);
                // idx now points just past the '&', and total at the next '-'; if these are equal,
                // the run is empty and stands for '&'.
                total = text.IndexOf('-', ++idx);

                if (total == idx)
                {
                    sb.Append('&');
                }
                else if (total > 0)
                {
                    // The substring includes the closing '-', which UTF-7 treats as the end of the
                    // shifted sequence. The UTF8 byte conversion only supplies the ASCII bytes
                    // that UTF7.GetString expects.
                    var code = "+" + text.Substring(idx, total - idx + 1);
                    code = code.Replace(',', '/');
                    sb.Append(Encoding.UTF7.GetString(Encoding.UTF8.GetBytes(code)));
                }
                else
                {
                    // IndexOf returns -1 when no '-' follows, which lands here; total cannot be 0
                    // because the search starts after an '&'.
                    throw new Exception("Unexpected IMAP-UTF7 encoding");
                }
                // total moves past the '-', so both the next search and the next Append start
                // after the run just decoded.
                idx = text.IndexOf('&', ++total);
            }

            // Copies whatever follows the last run; for text ending in '-', this appends nothing.
            sb.Append(text, total, text.Length - total);

            return sb.ToString();
        }
    }
}
