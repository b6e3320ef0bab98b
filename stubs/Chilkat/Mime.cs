// Stand-in for the Chilkat package (not served): the MIME part that MimeUtils, the Zimbra calendar exporters and
// the Notes mail exporter read, handing on to the served MimeKit.
using System.Text;
using MimeKit;

namespace Chilkat;

public class Mime
{
    private MimeEntity _entity;

    public Mime()
    {
    }

    private Mime(MimeEntity entity)
    {
        _entity = entity;
    }

    public bool LoadMimeBytes(byte[] mimeBytes)
    {
        try
        {
            _entity = MimeEntity.Load(new MemoryStream(mimeBytes ?? Array.Empty<byte>()));
            return true;
        }
        catch (FormatException)
        {
            return false;
        }
    }

    /// <summary>The media type as the part's Content-Type header gives it, such as "text/calendar".</summary>
    public string ContentType => _entity?.ContentType.MimeType ?? string.Empty;

    /// <summary>"attachment", "inline", or empty when the part has no Content-Disposition.</summary>
    public string Disposition => _entity?.ContentDisposition?.Disposition ?? string.Empty;

    public int NumParts => (_entity as Multipart)?.Count ?? 0;

    public string Filename
    {
        get => (_entity as MimePart)?.FileName ?? _entity?.ContentDisposition?.FileName;
        set
        {
            if (_entity is MimePart part)
            {
                part.FileName = value;
            }
            else if (_entity != null)
            {
                _entity.ContentDisposition ??= new ContentDisposition();
                _entity.ContentDisposition.FileName = value;
            }
        }
    }

    public Mime GetPart(int index)
    {
        return _entity is Multipart multipart && index >= 0 && index < multipart.Count ? new Mime(multipart[index]) : null;
    }

    public bool IsPlainText()
    {
        return _entity?.ContentType.IsMimeType("text", "plain") == true;
    }

    public bool IsHtml()
    {
        return _entity?.ContentType.IsMimeType("text", "html") == true;
    }

    public bool IsAttachment()
    {
        return _entity?.IsAttachment == true;
    }

    public string GetHeaderField(string fieldName)
    {
        return _entity?.Headers[fieldName];
    }

    /// <summary>A parameter of the Content-Disposition or Content-Type header, such as its filename; null when absent.</summary>
    public string GetHeaderFieldAttribute(string name, string attrName)
    {
        ParameterList parameters = null;
        if (string.Equals(name, "Content-Disposition", StringComparison.OrdinalIgnoreCase))
        {
            parameters = _entity?.ContentDisposition?.Parameters;
        }
        else if (string.Equals(name, "Content-Type", StringComparison.OrdinalIgnoreCase))
        {
            parameters = _entity?.ContentType.Parameters;
        }

        return parameters != null && parameters.TryGetValue(attrName, out string value) ? value : null;
    }

    /// <summary>The body with its transfer encoding undone; null for a part without a body of its own.</summary>
    public byte[] GetBodyBinary()
    {
        if (_entity is not MimePart { Content: not null } part)
        {
            return null;
        }

        using var decoded = new MemoryStream();
        part.Content.DecodeTo(decoded);
        return decoded.ToArray();
    }

    public string GetBodyDecoded()
    {
        if (_entity is TextPart text)
        {
            return text.Text;
        }

        var bytes = GetBodyBinary();
        return bytes == null ? string.Empty : Encoding.UTF8.GetString(bytes);
    }

    /// <summary>The body as it stands in the message, still in its transfer encoding.</summary>
    public string GetEntireBody()
    {
        if (_entity is not MimePart { Content: not null } part)
        {
            return string.Empty;
        }

        using var raw = new MemoryStream();
        part.Content.WriteTo(raw);
        return Encoding.UTF8.GetString(raw.ToArray());
    }

    public string GetMime()
    {
        if (_entity == null)
        {
            return string.Empty;
        }

        using var output = new MemoryStream();
        _entity.WriteTo(Email.Crlf, output);
        return Encoding.UTF8.GetString(output.ToArray());
    }
}
