namespace ObbeNo.Domain.Connections.Exceptions;

/// <summary>
/// The customer already has a connection of the same type with the name.
/// </summary>
public class DuplicateConnectionNameException : Exception
{
    public DuplicateConnectionNameException(string name)
        : base($"A connection named '{name}' already exists.")
    {
    }
}
