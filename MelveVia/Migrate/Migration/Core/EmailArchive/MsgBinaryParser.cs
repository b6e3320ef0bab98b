/*
 * Treats one .msg file as a one-message archive. The base gets an empty name, so it opens no
 * stream. The first GetNextEmail call converts the file to MIME into the output and later calls
 * write nothing; a non-.msg extension writes nothing yet still counts as read.
 */
using System.IO;
using MelveVia.Migrate.Common;
using NLog;

namespace MelveVia.Migrate.Migration.Core.EmailArchive
{
    public class MsgBinaryParser : MboxBinaryParser
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        private bool hasRead;

        public MsgBinaryParser(string fileName) : base(string.Empty)
        {
            _fileName = fileName;
        }

        public override void GetNextEmail(Stream outStream, out string identifier)
        {
            identifier = null;

            if (hasRead)
            {
                return;
            }

            if (".msg".Equals(_fileName.GetExtensionSafe(), System.StringComparison.OrdinalIgnoreCase))
            {
                using var file = File.Open(_fileName, FileMode.Open, FileAccess.Read);
                var msg = MsgUtil.ConvertToMime(new Independentsoft.Msg.Message(file));
                msg.Save(outStream);
            }

            hasRead = true;
        }
    }
}
