using Google.GData.Client;

namespace MelveVia.Migrate.Migration.Google
{
    /// <summary>
    /// Interface for GMail service.
    /// </summary>
    public interface IGMailService
    {
        Service Service { get; set; }

        int Timeout { get; set; }
    }
}
