namespace ObbeNo.Domain.Connections.Exceptions;

/// <summary>
/// The connection's platform or side (source or destination) does not fit the request.
/// </summary>
public class UnsupportedConnectionTypeException : Exception
{
    public UnsupportedConnectionTypeException(string message)
        : base(message)
    {
    }
}
