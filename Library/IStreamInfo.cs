/// <summary>
/// Exposes a position, a capacity and a byte array through getters.
/// </summary>
internal interface IStreamInfo
{
    long GetPosition();
    int GetCapacity();
    byte[] GetData();
}
