namespace ObbeNo.DataAccess.Models;

/// <summary>
/// A file that belongs to a platform connection (a key or certificate file), kept per instance
/// of the product.
/// </summary>
public class PlatformConnectionFileEntry
{
    public int Id { get; set; }

    public int ConnectionId { get; set; }

    public string InstanceId { get; set; }

    public string? Name { get; set; }

    public byte[]? Data { get; set; }
}
