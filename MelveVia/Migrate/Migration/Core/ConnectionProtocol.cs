namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// The protocol of a server connection.
    /// </summary>
    public enum ConnectionProtocol
    {
        Https,
        HTTP
    }
}
