namespace ObbeNo.Common.EncryptionManager;

/// <summary>
/// Encrypts the settings of platform connections for storage, and decrypts them.
/// </summary>
public interface IConnectionEncryption
{
    string Encrypt(string plainText);

    string Decrypt(string encryptedText);
}
