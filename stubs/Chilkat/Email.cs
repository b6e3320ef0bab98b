// Stand-in for the Chilkat package (not served): the mail message that InternalMailMessage wraps and that the IMAP
// exporter, EmailUtils, MessageIdHelper and the send services use. It holds a MimeKit MimeMessage (served) and
// reads and changes it through the members the callers call.
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;
using MimeKit.Utils;

namespace Chilkat;

public class Email : IDisposable
{
    /// <summary>Messages are written with CRLF line ends, as mail is sent.</summary>
    internal static readonly FormatOptions Crlf = CreateCrlf();
    private MimeMessage _message;
    private readonly int? _serverSize;
    private readonly int? _serverAttachments;

    public Email()
    {
        _message = new MimeMessage();
    }

    /// <summary>A message from an IMAP fetch; a header-only fetch brings the size and attachment count the server gave.</summary>
    internal Email(MimeMessage message, int? serverSize = null, int? serverAttachments = null)
    {
        _message = message;
        _serverSize = serverSize;
        _serverAttachments = serverAttachments;
    }

    public string LastErrorText { get; private set; } = string.Empty;

    public string Subject
    {
        get => _message.Subject;
        set => _message.Subject = value;
    }

    /// <summary>The From header as "Name &lt;address&gt;".</summary>
    public string From
    {
        get => _message.From.ToString();
        set
        {
            _message.From.Clear();
            if (!string.IsNullOrEmpty(value) && InternetAddressList.TryParse(value, out var list))
            {
                _message.From.AddRange(list);
            }
        }
    }

    public string FromAddress
    {
        get => _message.From.Mailboxes.FirstOrDefault()?.Address;
        set => SetFrom(FromName, value);
    }

    public string FromName
    {
        get => _message.From.Mailboxes.FirstOrDefault()?.Name;
        set => SetFrom(value, FromAddress);
    }

    public string Mailer
    {
        get => _message.Headers["X-Mailer"];
        set
        {
            if (value == null) _message.Headers.Remove("X-Mailer");
            else _message.Headers["X-Mailer"] = value;
        }
    }

    /// <summary>The plain text body, or the HTML body when there is no plain one.</summary>
    public string Body
    {
        get => _message.TextBody ?? _message.HtmlBody ?? string.Empty;
        set => SetBody("plain", value);
    }

    /// <summary>The charset of the text bodies; setting it writes them again in that charset.</summary>
    public string Charset
    {
        get => BodyParts().Select(p => p.ContentType.Charset).FirstOrDefault(c => c != null);
        set
        {
            foreach (var part in BodyParts().ToList())
            {
                part.SetText(value, part.Text);
            }
        }
    }

    public string EmailDateStr => _message.Headers[HeaderId.Date];

    /// <summary>The size of the whole message in bytes (for a header-only fetch, the size the server gave).</summary>
    public int Size => _serverSize ?? GetMimeBinary().Length;

    public int NumTo => _message.To.Mailboxes.Count();

    public int NumCC => _message.Cc.Mailboxes.Count();

    public int NumBcc => _message.Bcc.Mailboxes.Count();

    public int NumAttachments => _serverAttachments ?? Attachments().Count;

    public int NumHeaderFields => _message.Headers.Count;

    /// <summary>The header block as it is written in the message.</summary>
    public string Header
    {
        get
        {
            using var output = new MemoryStream();
            _message.Headers.WriteTo(Crlf, output);
            return Encoding.UTF8.GetString(output.ToArray());
        }
    }

    public string GetHeaderFieldName(int index) => _message.Headers[index].Field;

    public string GetHeaderFieldValue(int index) => _message.Headers[index].Value;

    /// <summary>The first value of the field, or null when the message has none.</summary>
    public string GetHeaderField(string fieldName) => _message.Headers[fieldName];

    /// <summary>Adds the field only when the message does not have it yet.</summary>
    public void AddHeaderField(string fieldName, string fieldValue)
    {
        if (!_message.Headers.Contains(fieldName))
        {
            _message.Headers.Add(fieldName, fieldValue ?? string.Empty);
        }
    }

    /// <summary>Adds the field even when the message has it already.</summary>
    public void AddHeaderField2(string fieldName, string fieldValue)
    {
        _message.Headers.Add(fieldName, fieldValue ?? string.Empty);
    }

    public void RemoveHeaderField(string fieldName)
    {
        _message.Headers.RemoveAll(fieldName);
    }

    /// <summary>Whether a field of that name has a value matching the pattern, in which '*' stands for any text.</summary>
    public bool HasHeaderMatching(string fieldName, string valuePattern, bool caseSensitive)
    {
        var regex = new Regex("^" + Regex.Escape(valuePattern ?? string.Empty).Replace("\\*", ".*") + "$",
            caseSensitive ? RegexOptions.Singleline : RegexOptions.Singleline | RegexOptions.IgnoreCase);
        return _message.Headers.Where(h => string.Equals(h.Field, fieldName, StringComparison.OrdinalIgnoreCase)).Any(h => regex.IsMatch(h.Value));
    }

    public string GetToName(int index) => _message.To.Mailboxes.ElementAtOrDefault(index)?.Name;

    public string GetCcName(int index) => _message.Cc.Mailboxes.ElementAtOrDefault(index)?.Name;

    public string GetBccName(int index) => _message.Bcc.Mailboxes.ElementAtOrDefault(index)?.Name;

    public string GetToAddr(int index) => _message.To.Mailboxes.ElementAtOrDefault(index)?.Address;

    public string GetCcAddr(int index) => _message.Cc.Mailboxes.ElementAtOrDefault(index)?.Address;

    public string GetBccAddr(int index) => _message.Bcc.Mailboxes.ElementAtOrDefault(index)?.Address;

    public void ClearTo() => _message.To.Clear();

    public void ClearCC() => _message.Cc.Clear();

    public void ClearBcc() => _message.Bcc.Clear();

    public bool AddTo(string friendlyName, string emailAddress) => AddAddress(_message.To, friendlyName, emailAddress);

    public bool AddCC(string friendlyName, string emailAddress) => AddAddress(_message.Cc, friendlyName, emailAddress);

    public bool AddBcc(string friendlyName, string emailAddress) => AddAddress(_message.Bcc, friendlyName, emailAddress);

    /// <summary>Adds a comma-separated list of addresses; false when it does not parse.</summary>
    public bool AddMultipleTo(string commaSeparatedAddresses) => AddAddresses(_message.To, commaSeparatedAddresses);

    public bool AddMultipleCC(string commaSeparatedAddresses) => AddAddresses(_message.Cc, commaSeparatedAddresses);

    public bool AddMultipleBcc(string commaSeparatedAddresses) => AddAddresses(_message.Bcc, commaSeparatedAddresses);

    /// <summary>The Date header; unset when the message has none.</summary>
    public CkDateTime GetDt()
    {
        return _message.Headers.Contains(HeaderId.Date) ? new CkDateTime(_message.Date) : new CkDateTime();
    }

    public bool SetDt(CkDateTime dateTime)
    {
        _message.Date = dateTime.Value;
        return true;
    }

    public bool HasPlainTextBody() => FindBodyPart("plain") != null;

    public string GetPlainTextBody() => FindBodyPart("plain")?.Text;

    public bool HasHtmlBody() => FindBodyPart("html") != null;

    public string GetHtmlBody() => FindBodyPart("html")?.Text;

    /// <summary>Sets the body of the given type ("text/plain", "text/html"; a bare "text" is plain), keeping a body of the other type as its alternative.</summary>
    public void SetTextBody(string bodyText, string contentType)
    {
        var slash = contentType?.IndexOf('/') ?? -1;
        SetBody(slash >= 0 ? contentType.Substring(slash + 1).Trim() : "plain", bodyText);
    }

    public void SetHtmlBody(string html) => SetBody("html", html);

    public void AddHtmlAlternativeBody(string body) => SetBody("html", body);

    public void AddPlainTextAlternativeBody(string body) => SetBody("plain", body);

    /// <summary>Sets the HTML body from bytes in the named charset.</summary>
    public void SetMbHtmlBody(string charset, byte[] inData)
    {
        SetBody("html", Encoding.GetEncoding(charset).GetString(inData ?? Array.Empty<byte>()));
    }

    /// <summary>Appends the text to the plain text body, or to the body there is.</summary>
    public void AppendToBody(string str)
    {
        var part = FindBodyPart("plain") ?? FindBodyPart("html");
        if (part == null)
        {
            SetBody("plain", str);
        }
        else
        {
            part.SetText(part.ContentType.Charset ?? "utf-8", part.Text + str);
        }
    }

    public byte[] GetMimeBinary()
    {
        using var output = new MemoryStream();
        _message.WriteTo(Crlf, output);
        return output.ToArray();
    }

    public bool SetFromMimeBytes(byte[] mimeBytes)
    {
        try
        {
            _message = MimeMessage.Load(new MemoryStream(mimeBytes));
            return true;
        }
        catch (FormatException ex)
        {
            LastErrorText = ex.Message;
            return false;
        }
    }

    public void SaveEml(string emlFilePath)
    {
        _message.WriteTo(Crlf, emlFilePath);
    }

    public bool LoadEml(string emlFilePath)
    {
        try
        {
            _message = MimeMessage.Load(emlFilePath);
            return true;
        }
        catch (Exception ex) when (ex is IOException or FormatException or UnauthorizedAccessException)
        {
            LastErrorText = ex.Message;
            return false;
        }
    }

    public string GetAttachmentFilename(int index)
    {
        var entity = AttachmentAt(index);
        return (entity as MimePart)?.FileName ?? entity?.ContentDisposition?.FileName ?? entity?.ContentType.Name;
    }

    public void SetAttachmentFilename(int index, string filename)
    {
        var entity = AttachmentAt(index);
        if (entity is MimePart part)
        {
            part.FileName = filename;
        }
        else if (entity != null)
        {
            entity.ContentDisposition ??= new ContentDisposition(ContentDisposition.Attachment);
            entity.ContentDisposition.FileName = filename;
        }
    }

    public byte[] GetAttachmentData(int index)
    {
        var entity = AttachmentAt(index);
        if (entity == null)
        {
            return null;
        }

        using var output = new MemoryStream();
        if (entity is MimePart { Content: not null } part)
        {
            part.Content.DecodeTo(output);
        }
        else if (entity is MessagePart { Message: not null } message)
        {
            message.Message.WriteTo(Crlf, output);
        }

        return output.ToArray();
    }

    public int GetAttachmentSize(int index) => GetAttachmentData(index)?.Length ?? 0;

    public bool DropSingleAttachment(int index)
    {
        var entity = AttachmentAt(index);
        return entity != null && Remove(entity);
    }

    public void DropAttachments()
    {
        foreach (var entity in Attachments())
        {
            Remove(entity);
        }
    }

    public bool AddDataAttachment(string fileName, byte[] content)
    {
        return AddDataAttachment2(fileName, content, MimeTypes.GetMimeType(fileName ?? string.Empty));
    }

    public bool AddDataAttachment2(string fileName, byte[] content, string contentType)
    {
        if (!MimeKit.ContentType.TryParse(string.IsNullOrEmpty(contentType) ? "application/octet-stream" : contentType, out var type))
        {
            LastErrorText = "Invalid content type: " + contentType;
            return false;
        }

        var part = new MimePart(type)
        {
            Content = new MimeContent(new MemoryStream(content ?? Array.Empty<byte>())),
            ContentDisposition = new ContentDisposition(ContentDisposition.Attachment),
            ContentTransferEncoding = ContentEncoding.Base64,
            FileName = fileName
        };
        if (_message.Body is Multipart { ContentType.MediaSubtype: var subtype } mixed && subtype.Equals("mixed", StringComparison.OrdinalIgnoreCase))
        {
            mixed.Add(part);
        }
        else
        {
            var wrapper = new Multipart("mixed");
            if (_message.Body != null)
            {
                wrapper.Add(_message.Body);
            }

            wrapper.Add(part);
            _message.Body = wrapper;
        }

        return true;
    }

    /// <summary>Adds an inline part that the HTML body can show, and returns its Content-ID.</summary>
    public string AddRelatedData(string fileName, byte[] inData)
    {
        var part = new MimePart(MimeTypes.GetMimeType(fileName ?? string.Empty))
        {
            Content = new MimeContent(new MemoryStream(inData ?? Array.Empty<byte>())),
            ContentDisposition = new ContentDisposition(ContentDisposition.Inline),
            ContentTransferEncoding = ContentEncoding.Base64,
            ContentId = MimeUtils.GenerateMessageId(),
            FileName = fileName
        };
        var html = FindBodyPart("html");
        var parent = html == null ? null : FindParent(_message.Body, html);
        if (parent is MultipartRelated related)
        {
            related.Add(part);
        }
        else if (html != null)
        {
            Replace(html, new MultipartRelated { html, part });
        }
        else
        {
            Replace(_message.Body, _message.Body == null ? new MultipartRelated { part } : new MultipartRelated { _message.Body, part });
        }

        return part.ContentId;
    }

    public void Dispose()
    {
        _message?.Dispose();
    }

    private static FormatOptions CreateCrlf()
    {
        var options = FormatOptions.Default.Clone();
        options.NewLineFormat = NewLineFormat.Dos;
        return options;
    }

    private void SetFrom(string name, string address)
    {
        _message.From.Clear();
        _message.From.Add(new MailboxAddress(name ?? string.Empty, address ?? string.Empty));
    }

    private static bool AddAddress(InternetAddressList list, string name, string address)
    {
        if (string.IsNullOrEmpty(address))
        {
            return false;
        }

        list.Add(new MailboxAddress(name ?? string.Empty, address));
        return true;
    }

    private static bool AddAddresses(InternetAddressList list, string addresses)
    {
        if (string.IsNullOrWhiteSpace(addresses) || !InternetAddressList.TryParse(addresses, out var parsed))
        {
            return false;
        }

        list.AddRange(parsed);
        return true;
    }

    private IEnumerable<TextPart> BodyParts()
    {
        return _message.BodyParts.OfType<TextPart>().Where(p => !p.IsAttachment && (p.IsPlain || p.IsHtml));
    }

    private TextPart FindBodyPart(string subtype)
    {
        return BodyParts().FirstOrDefault(p => p.ContentType.IsMimeType("text", subtype));
    }

    private List<MimeEntity> Attachments() => _message.Attachments.ToList();

    private MimeEntity AttachmentAt(int index)
    {
        var attachments = Attachments();
        return index >= 0 && index < attachments.Count ? attachments[index] : null;
    }

    /// <summary>Replaces the text of the body of that subtype, or adds one: beside the other body as its alternative, or as the body.</summary>
    private void SetBody(string subtype, string text)
    {
        var existing = FindBodyPart(subtype);
        if (existing != null)
        {
            existing.SetText(existing.ContentType.Charset ?? "utf-8", text ?? string.Empty);
            return;
        }

        var added = new TextPart(subtype);
        added.SetText("utf-8", text ?? string.Empty);
        var other = BodyParts().FirstOrDefault();
        if (other == null)
        {
            if (_message.Body is Multipart multipart)
            {
                multipart.Insert(0, added);
            }
            else
            {
                _message.Body = _message.Body == null ? added : new Multipart("mixed") { added, _message.Body };
            }

            return;
        }

        var plainFirst = subtype.Equals("plain", StringComparison.OrdinalIgnoreCase);
        if (FindParent(_message.Body, other) is MultipartAlternative alternative)
        {
            if (plainFirst)
            {
                alternative.Insert(0, added);
            }
            else
            {
                alternative.Add(added);
            }

            return;
        }

        var wrapper = new MultipartAlternative();
        Replace(other, wrapper);
        wrapper.Add(plainFirst ? added : other);
        wrapper.Add(plainFirst ? other : added);
    }

    private static Multipart FindParent(MimeEntity root, MimeEntity target)
    {
        if (root is not Multipart multipart)
        {
            return null;
        }

        foreach (var child in multipart)
        {
            if (ReferenceEquals(child, target))
            {
                return multipart;
            }

            var found = FindParent(child, target);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    private void Replace(MimeEntity target, MimeEntity replacement)
    {
        var parent = FindParent(_message.Body, target);
        if (parent == null)
        {
            _message.Body = replacement;
        }
        else
        {
            parent[parent.IndexOf(target)] = replacement;
        }
    }

    private bool Remove(MimeEntity target)
    {
        var parent = FindParent(_message.Body, target);
        if (parent != null)
        {
            return parent.Remove(target);
        }

        if (ReferenceEquals(_message.Body, target))
        {
            _message.Body = null;
            return true;
        }

        return false;
    }
}
