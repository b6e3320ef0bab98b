// Stand-in for the Chilkat package (not served): the library-wide unlock that MimeUtils and ImapWrapper call.
// This stand-in holds no licensed features and makes no key: it accepts no unlock code. Its IMAP and MIME members
// hand on to the served MailKit/MimeKit and do not depend on the unlock.
namespace Chilkat;

public class Global
{
    /// <summary>Always false: no unlock code is accepted.</summary>
    public bool UnlockBundle(string unlockCode)
    {
        return false;
    }
}
