namespace ObbeNo.Domain.Crypto;

public interface ICryptoManager
{
    /// <summary>
    /// Brings the stored secrets to the latest encryption version; false when that failed.
    /// </summary>
    bool ReEncryptData();
}
