namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A record that can be written as bytes (to Redis) and read back from them.
    /// </summary>
    public interface IByteConvertible
    {
        byte[] GetBytes();

        void FromBytes(byte[] ba);
    }
}
