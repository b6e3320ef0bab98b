/// <summary>
/// Exposes a key's length, its raw bytes and an expiry in ticks.
/// </summary>
internal interface IKeyMaterial 
{
    int GetKeyLength();

    byte[] GetKeyBytes();

    long GetExpiryTicks();
}
