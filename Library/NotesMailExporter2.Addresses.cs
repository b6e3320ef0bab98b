using System.Collections.Generic;
using Domino;
using MelveVia.Migrate.Common;
using MelveVia.Migrate.Migration.Core;

/// <summary>
/// The Notes item and view names a mail document is read through, and its senders and recipients.
/// </summary>
internal sealed partial class NotesMailExporter2
{
    // Views of the mail database that stand for the special folders.
    internal const string FOLDER_INBOX = "($Inbox)";
    internal const string FOLDER_SENT = "($Sent)";
    internal const string FOLDER_DRAFTS = "($Drafts)";
    internal const string FOLDER_TRASH = "($SoftDeletions)";
    internal const string FOLDER_OUT_OF_OFFICE = "(Out Of Office)";
    // Taken out of folder names: the mark of Notes' own views.
    private const string FOLDER_NAME_SEPARATOR = "$";

    private const string ITEM_POSTEDDATE = "PostedDate";
    private const string ITEM_MODIFIEDDATE = "$Modified";
    private const string ITEM_SUBJECT = "Subject";
    private const string ITEM_IMPORTANCE = "Importance";
    private const string ITEM_INTERNET_MESSAGE_ID = "$MessageID";
    private const string ITEM_INTERNET_MAIL_HEADER = "$MIMETrack";
    private const string ITEM_MAILER = "$Mailer";
    private const string ITEM_ORIG_RECIPIENT = "OriginalTo";
    private const string ITEM_ORIG_SUBJECT = "OriginalSubject";
    private const string ITEM_FROM = "From";
    private const string ITEM_SENDTO = "SendTo";
    private const string ITEM_COPYTO = "CopyTo";
    private const string ITEM_BLINDCOPYTO = "BlindCopyTo";
    private const string STREAM_BODY = "Body";
    // The importance a message is flagged for: Notes' "1", high.
    private const string DOCUMENT_KEY_NORMAL = "1";
    private const string TEXT_FILE_EXTENSION = ".txt";
    private const string XHEADER_ORIGINAL_SUBJECT = "X-Original-Subject";
    private const string CONTENT_TYPE = "Content-Transfer-Encoding: binary";
    private const string CONTENT_TYPE_REPLACE = "Content-Transfer-Encoding: base64";

    /// <summary>
    /// Sets the sender and the recipients from the Notes items, names resolved as the contacts'
    /// are. MIME content carries its own address headers, so it keeps them when it has a sender.
    /// </summary>
    private void ProcessAddressAndHeaders(NotesDocument doc, Dictionary<string, string> originalAddresses, bool useMimeData)
    {
        if (useMimeData && !string.IsNullOrEmpty(_emailMessage.FromAddress))
        {
            return;
        }

        NotesNameResolution resolution = _configuration.NotesNameResolutionContacts;
        SetMessageFrom(ResolveNotesName(_configuration, _session, GetOriginalAddressString(doc, originalAddresses, ITEM_FROM), resolution));
        foreach (NameValueStringPair pair in ResolveNotesNameList(_configuration, _session, GetOriginalAddressString(doc, originalAddresses, ITEM_SENDTO), resolution))
        {
            _emailMessage.AddTo(pair.Name, pair.Value);
        }
        foreach (NameValueStringPair pair in ResolveNotesNameList(_configuration, _session, GetOriginalAddressString(doc, originalAddresses, ITEM_COPYTO), resolution))
        {
            _emailMessage.AddCC(pair.Name, pair.Value);
        }
        foreach (NameValueStringPair pair in ResolveNotesNameList(_configuration, _session, GetOriginalAddressString(doc, originalAddresses, ITEM_BLINDCOPYTO), resolution))
        {
            _emailMessage.AddBcc(pair.Name, pair.Value);
        }
    }
}
