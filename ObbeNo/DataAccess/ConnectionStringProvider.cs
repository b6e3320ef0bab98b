/*
 * Every call to GetConnectionString reads the configuration again and decrypts it anew, with no
 * caching, so the next call picks up a changed setting.
 */
using MelveVia.Migrate.Common;
using Microsoft.Extensions.Configuration;

namespace ObbeNo.DataAccess;

/// <summary>
/// Reads <c>ConnectionStrings:SqlConnection</c>. The installer utilities write it there encrypted
/// with <see cref="Encrypt"/>; this provider decrypts it with the same key.
/// </summary>
public class ConnectionStringProvider : IConnectionStringProvider
{
    private const string SqlConnectionName = "SqlConnection";

    private const string EncryptionKey = "ObbeNo.DataAccess.ConnectionStrings";

    private readonly IConfiguration _configuration;

    public ConnectionStringProvider(IConfiguration configuration)
    {
        _configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
    }

    public string GetConnectionString()
    {
        var encrypted = _configuration.GetConnectionString(SqlConnectionName);
        // A missing or empty entry fails here with the setting's name, so an empty string never
        // reaches the decryption.
        if (string.IsNullOrEmpty(encrypted))
        {
            throw new InvalidOperationException($"The setting ConnectionStrings:{SqlConnectionName} is missing.");
        }

        return StringUtil.DeStr(encrypted, EncryptionKey);
    }

    public string Encrypt(string connectionString)
    {
        // Null and empty are refused, which matches the read side: it treats an empty entry as
        // missing.
        ArgumentException.ThrowIfNullOrEmpty(connectionString);
        return StringUtil.EncStr(connectionString, EncryptionKey);
    }
}
