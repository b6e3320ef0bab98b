namespace ObbeNo.Domain.Crypto;

/// <summary>
/// The stored secrets could not be brought to the latest encryption version.
/// </summary>
public class ReEncryptionFailedException : Exception
{
    public ReEncryptionFailedException()
        : base("The stored data could not be encrypted again with the latest encryption version.")
    {
    }
}
