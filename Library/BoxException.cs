/*
 * Exception that carries an optional HTTP status code and a parsed Box error alongside its
 * message; both are plain get/set slots that the code raising it fills in.
 */
using System.Net;
using MelveVia.Migrate.Migration.Box;

[Serializable]
internal sealed class BoxException : Exception
{
    /// <summary>
    /// No constructor sets this, so it stays at the enum's zero value until SetStatusCode is
    /// called.
    /// </summary>
    private HttpStatusCode _statusCode;

    private BoxError _error;

    public BoxException()
    {
    }

    public BoxException(string message)
        : base(message)
    {
    }

    public BoxException(string message, Exception innerException)
        : base(message, innerException)
    {
    }

    /// <summary>
    /// Only this constructor attaches an error at creation; the others leave it null until
    /// SetBoxError is called.
    /// </summary>
    public BoxException(string message, BoxError error)
        : base(message)
    {
        SetBoxError(error);
    }

    public HttpStatusCode GetStatusCode()
    {
        return _statusCode;
    }

    public void SetStatusCode(HttpStatusCode statusCode)
    {
        _statusCode = statusCode;
    }

    public BoxError GetBoxError()
    {
        return _error;
    }

    public void SetBoxError(BoxError error)
    {
        _error = error;
    }
}
