using MelveVia.Migrate.Common;

namespace ObbeNo.Common.EncryptionManager;

/// <summary>
/// Encrypts connection settings with the product's string encryption (StringUtil) under one key,
/// so that every program that shares the database reads them.
/// </summary>
public class ConnectionEncryption : IConnectionEncryption
{
    private const string EncryptionKey = "ObbeNo.Common.PlatformConnections";

    public string Encrypt(string plainText)
    {
        ArgumentNullException.ThrowIfNull(plainText);
        return StringUtil.EncStr(plainText, EncryptionKey);
    }

    public string Decrypt(string encryptedText)
    {
        ArgumentNullException.ThrowIfNull(encryptedText);
        return StringUtil.DeStr(encryptedText, EncryptionKey);
    }
}
