namespace MelveVia.Migrate.Migration.Microsoft.Models.Email;

public partial class MsGraphMessage
{
    /// <summary>
    /// Releases the MIME stream of a large message, which the message owns once it is returned.
    /// </summary>
    public void Dispose()
    {
        MimeStream?.Dispose();
        MimeStream = null;
    }
}
