// Stand-in for the Chilkat package (not served): the IMAP client that ImapWrapper, ImapBaseExporter, the generic
// IMAP exporter and the IMAP mail scan use. It hands on to the served MailKit ImapClient. The connection runs
// through a pass-through stream, so that raw commands (SendRawCommand) go to the same session between MailKit's
// own commands, and so that LastResponse holds what the server last answered.
using System.Net.Security;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace Chilkat;

/// <summary>
/// Runs an IMAP session through a MailKit ImapClient over a TcpClient stream, wrapped in an
/// SslStream when Ssl is set, inside a TapStream. The TapStream clears the response buffer on each
/// client write and appends every read from the server, cut to the last 65536 characters, so
/// LastResponse holds the latest answer. SendRawCommand writes its own tagged line straight to the
/// inner stream and reads up to the line with that tag, so raw commands share the session with
/// MailKit's. Connect must come before Login, and SelectMailbox before Search or a fetch. Failures
/// are caught and go to LastErrorText, and the method returns false, null or an empty string.
/// </summary>
public class Imap : IDisposable
{
    private const int MaxResponseLength = 65536;
    private readonly StringBuilder _response = new();
    private TcpClient _tcp;
    private TapStream _tap;
    private ImapClient _client;
    private ImapFolder _selected;
    private int _rawTag;

    public int Port { get; set; } = 143;

    /// <summary>Implicit TLS on connect.</summary>
    public bool Ssl { get; set; }

    /// <summary>Seconds; 0 keeps the default.</summary>
    public int ConnectTimeout { get; set; }

    /// <summary>Seconds; 0 keeps the default.</summary>
    public int ReadTimeout { get; set; }

    /// <summary>When false, fetching a whole message marks it as seen.</summary>
    public bool PeekMode { get; set; }

    /// <summary>"PLAIN" logs in with SASL PLAIN (with AuthzId as the authorization identity); otherwise the client chooses.</summary>
    public string AuthMethod { get; set; }

    public string AuthzId { get; set; }

    public string LoggedInUser { get; private set; }

    public string LastErrorText { get; private set; } = string.Empty;

    public string LastResponse
    {
        get => _response.ToString();
        private set => _response.Clear().Append(value);
    }

    public int NumMessages => _selected?.Count ?? 0;

    public bool Connect(string domainName)
    {
        try
        {
            Disconnect();
            var tcp = new TcpClient();
            var connectTimeout = TimeSpan.FromSeconds(ConnectTimeout > 0 ? ConnectTimeout : 30);
            if (!tcp.ConnectAsync(domainName, Port).Wait(connectTimeout))
            {
                tcp.Dispose();
                throw new TimeoutException($"Connecting to {domainName}:{Port} timed out.");
            }

            Stream stream = tcp.GetStream();
            if (ReadTimeout > 0)
            {
                stream.ReadTimeout = ReadTimeout * 1000;
            }

            if (Ssl)
            {
                var ssl = new SslStream(stream, false);
                ssl.AuthenticateAsClient(domainName);
                stream = ssl;
            }

            _tcp = tcp;
            _tap = new TapStream(stream, this);
            _client = new ImapClient();
            if (ReadTimeout > 0)
            {
                _client.Timeout = ReadTimeout * 1000;
            }

            _client.Connect(_tap, domainName, Port, SecureSocketOptions.None);
            return true;
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            Disconnect();
            return false;
        }
    }

    public bool IsConnected() => _client?.IsConnected == true;

    public bool IsLoggedIn() => _client?.IsAuthenticated == true;

    public bool Login(string loginName, string password)
    {
        try
        {
            if (string.Equals(AuthMethod, "PLAIN", StringComparison.OrdinalIgnoreCase))
            {
                var plain = new SaslMechanismPlain(loginName, password);
                if (!string.IsNullOrEmpty(AuthzId))
                {
                    plain.AuthorizationId = AuthzId;
                }

                _client.Authenticate(plain);
            }
            else
            {
                _client.Authenticate(loginName, password);
            }

            LoggedInUser = loginName;
            return true;
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return false;
        }
    }

    /// <summary>Sends LOGOUT and closes the connection.</summary>
    public bool Logout()
    {
        try
        {
            if (IsConnected())
            {
                _client.Disconnect(true);
            }

            return true;
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return false;
        }
        finally
        {
            LoggedInUser = null;
        }
    }

    public bool Disconnect()
    {
        try
        {
            if (IsConnected())
            {
                _client.Disconnect(false);
            }
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
        }

        _client?.Dispose();
        _client = null;
        _tap = null;
        _tcp?.Dispose();
        _tcp = null;
        _selected = null;
        return true;
    }

    /// <summary>Sends one command line as it is, on the open session, and returns the whole answer (untagged lines and the tagged status line).</summary>
    public string SendRawCommand(string rawCommand)
    {
        if (_tap == null)
        {
            LastErrorText = "Not connected.";
            return string.Empty;
        }

        try
        {
            var tag = "CK" + (++_rawTag).ToString("D4");
            var answer = _tap.Exchange(tag, rawCommand.TrimEnd('\r', '\n'));
            LastResponse = answer;
            var status = answer.Split("\r\n", StringSplitOptions.RemoveEmptyEntries).LastOrDefault() ?? string.Empty;
            if (!status.StartsWith(tag + " OK", StringComparison.OrdinalIgnoreCase))
            {
                LastErrorText = status;
            }

            return answer;
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return string.Empty;
        }
    }

    /// <summary>The mailboxes under the reference whose names match the IMAP pattern ('*' any text, '%' any text within one level).</summary>
    public Mailboxes ListMailboxes(string reference, string wildcardedMailbox)
    {
        try
        {
            var ns = _client.PersonalNamespaces.FirstOrDefault() ?? new FolderNamespace('/', string.Empty);
            var separator = Regex.Escape(ns.DirectorySeparator.ToString());
            var pattern = "^" + Regex.Escape((reference ?? string.Empty) + (string.IsNullOrEmpty(wildcardedMailbox) ? "*" : wildcardedMailbox))
                .Replace("\\*", ".*").Replace("%", "[^" + separator + "]*") + "$";
            var regex = new Regex(pattern, RegexOptions.Singleline);
            var folders = _client.GetFolders(ns, StatusItems.None, false)
                .Where(f => regex.IsMatch(f.FullName))
                .Select(f => (f.FullName, !f.Attributes.HasFlag(FolderAttributes.NoSelect) && !f.Attributes.HasFlag(FolderAttributes.NonExistent)));
            return new Mailboxes(folders.ToList());
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return null;
        }
    }

    public bool SelectMailbox(string mailbox)
    {
        try
        {
            var folder = (ImapFolder)_client.GetFolder(mailbox);
            folder.Open(FolderAccess.ReadWrite);
            _selected = folder;
            return true;
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return false;
        }
    }

    /// <summary>Searches the selected mailbox with IMAP search criteria; the set holds UIDs or sequence numbers as asked.</summary>
    public MessageSet Search(string criteria, bool bUid)
    {
        try
        {
            var uids = _selected.Search(criteria).UniqueIds;
            if (bUid || uids.Count == 0)
            {
                return new MessageSet(uids.Select(u => u.Id).ToList(), bUid);
            }

            var numbers = _selected.Fetch(uids, new FetchRequest(MessageSummaryItems.UniqueId))
                .Select(s => (uint)(s.Index + 1)).OrderBy(n => n).ToList();
            return new MessageSet(numbers, false);
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return null;
        }
    }

    /// <summary>The whole message, by UID or by sequence number; null when it can't be fetched.</summary>
    public Email FetchSingle(uint msgId, bool bUid)
    {
        try
        {
            var message = bUid ? _selected.GetMessage(new UniqueId(msgId)) : _selected.GetMessage((int)msgId - 1);
            if (!PeekMode)
            {
                var flags = new StoreFlagsRequest(StoreAction.Add, MessageFlags.Seen) { Silent = true };
                if (bUid)
                {
                    _selected.Store(new UniqueId(msgId), flags);
                }
                else
                {
                    _selected.Store((int)msgId - 1, flags);
                }
            }

            return new Email(message);
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return null;
        }
    }

    /// <summary>The message's header only, with the size and the number of attachments the server gives.</summary>
    public Email FetchSingleHeader(uint msgId, bool bUid)
    {
        try
        {
            var request = new FetchRequest(MessageSummaryItems.UniqueId | MessageSummaryItems.Size | MessageSummaryItems.BodyStructure | MessageSummaryItems.Headers);
            var summary = (bUid
                ? _selected.Fetch(new[] { new UniqueId(msgId) }, request)
                : _selected.Fetch(new[] { (int)msgId - 1 }, request)).FirstOrDefault();
            if (summary == null)
            {
                LastErrorText = $"Message {msgId} not found.";
                return null;
            }

            using var header = new MemoryStream();
            summary.Headers.WriteTo(header);
            header.Write("\r\n"u8);
            header.Position = 0;
            return new Email(MimeMessage.Load(header), (int?)summary.Size, summary.Attachments?.Count() ?? 0);
        }
        catch (Exception ex)
        {
            LastErrorText = ex.Message;
            return null;
        }
    }

    public EmailBundle FetchBundle(MessageSet messageSet)
    {
        var emails = new List<Email>();
        for (var i = 0; i < messageSet.Count; i++)
        {
            var email = FetchSingle(messageSet.GetId(i), messageSet.HasUids);
            if (email == null)
            {
                return null;
            }

            emails.Add(email);
        }

        return new EmailBundle(emails);
    }

    public void Dispose()
    {
        Disconnect();
    }

    private void OnClientWrite()
    {
        _response.Clear();
    }

    private void OnServerRead(byte[] buffer, int offset, int count)
    {
        _response.Append(Encoding.UTF8.GetString(buffer, offset, count));
        if (_response.Length > MaxResponseLength)
        {
            _response.Remove(0, _response.Length - MaxResponseLength);
        }
    }

    /// <summary>Passes MailKit's reads and writes through, noting them, and runs raw exchanges on the same connection.</summary>
    private sealed class TapStream : Stream
    {
        private readonly Stream _inner;
        private readonly Imap _owner;

        public TapStream(Stream inner, Imap owner)
        {
            _inner = inner;
            _owner = owner;
        }

        public override bool CanRead => true;

        public override bool CanWrite => true;

        public override bool CanSeek => false;

        public override bool CanTimeout => _inner.CanTimeout;

        public override int ReadTimeout
        {
            get => _inner.ReadTimeout;
            set => _inner.ReadTimeout = value;
        }

        public override int WriteTimeout
        {
            get => _inner.WriteTimeout;
            set => _inner.WriteTimeout = value;
        }

        public override long Length => throw new NotSupportedException();

        public override long Position
        {
            get => throw new NotSupportedException();
            set => throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _inner.Read(buffer, offset, count);
            _owner.OnServerRead(buffer, offset, read);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _owner.OnClientWrite();
            _inner.Write(buffer, offset, count);
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();

        public override void SetLength(long value) => throw new NotSupportedException();

        /// <summary>Writes "tag command" and reads the answer up to the line tagged with the tag, literals included.</summary>
        public string Exchange(string tag, string command)
        {
            var line = Encoding.UTF8.GetBytes(tag + " " + command + "\r\n");
            _inner.Write(line, 0, line.Length);
            _inner.Flush();
            var answer = new MemoryStream();
            while (true)
            {
                var text = ReadLine(answer);
                var literal = Regex.Match(text, @"\{(\d+)\+?\}$");
                if (literal.Success)
                {
                    var remaining = int.Parse(literal.Groups[1].Value);
                    var buffer = new byte[remaining];
                    var offset = 0;
                    while (offset < remaining)
                    {
                        var read = _inner.Read(buffer, offset, remaining - offset);
                        if (read == 0)
                        {
                            throw new IOException("The server closed the connection.");
                        }

                        offset += read;
                    }

                    answer.Write(buffer, 0, remaining);
                    continue;
                }

                if (text.StartsWith(tag + " ", StringComparison.Ordinal))
                {
                    return Encoding.UTF8.GetString(answer.ToArray());
                }
            }
        }

        /// <summary>Reads one line into the answer and returns the line's text after the last literal, without its CRLF.</summary>
        private string ReadLine(MemoryStream answer)
        {
            var line = new MemoryStream();
            while (true)
            {
                var b = _inner.ReadByte();
                if (b < 0)
                {
                    throw new IOException("The server closed the connection.");
                }

                answer.WriteByte((byte)b);
                if (b == '\n')
                {
                    return Encoding.UTF8.GetString(line.ToArray()).TrimEnd('\r');
                }

                line.WriteByte((byte)b);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _inner.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

/// <summary>The mailboxes that ListMailboxes found, with whether each can be selected.</summary>
public class Mailboxes
{
    private readonly List<(string Name, bool Selectable)> _mailboxes;

    internal Mailboxes(List<(string Name, bool Selectable)> mailboxes)
    {
        _mailboxes = mailboxes;
    }

    public int Count => _mailboxes.Count;

    public string GetName(int index) => _mailboxes[index].Name;

    public bool IsSelectable(int index) => _mailboxes[index].Selectable;
}

/// <summary>Message ids from a search: UIDs when HasUids, else sequence numbers.</summary>
public class MessageSet : IDisposable
{
    private readonly List<uint> _ids;

    internal MessageSet(List<uint> ids, bool hasUids)
    {
        _ids = ids;
        HasUids = hasUids;
    }

    public bool HasUids { get; }

    public int Count => _ids.Count;

    public uint GetId(int index) => _ids[index];

    public void Dispose()
    {
    }
}

/// <summary>The messages FetchBundle downloaded.</summary>
public class EmailBundle
{
    internal EmailBundle(List<Email> emails)
    {
        Emails = emails;
    }

    internal List<Email> Emails { get; }
}
