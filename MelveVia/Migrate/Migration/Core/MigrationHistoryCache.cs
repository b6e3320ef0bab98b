using System.IO;
using System.Text;

namespace MelveVia.Migrate.Migration.Core
{
    /// <summary>
    /// A migration history record kept on a worker in a multi-server migration, until it is pushed
    /// to Redis and read back by the other workers.
    /// </summary>
    public class MigrationHistoryCache : InternalBase, IMigrationHistory, IByteConvertible
    {
        public MigrationHistoryCache(Configuration configuration, string userId, string id) : base(configuration, userId)
        {
            Id = id;
        }

        /// <summary>
        /// Parameterless constructor for rows read back from storage or from Redis.
        /// </summary>
        public MigrationHistoryCache()
        {
        }

        public string Hash { get; set; } = string.Empty;

        /// <summary>
        /// The id and the hash, each as a length-prefixed UTF-8 string; the user is the Redis key's.
        /// </summary>
        public byte[] GetBytes()
        {
            using var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(Id ?? string.Empty);
                writer.Write(Hash ?? string.Empty);
            }

            return stream.ToArray();
        }

        public void FromBytes(byte[] ba)
        {
            using var reader = new BinaryReader(new MemoryStream(ba), Encoding.UTF8);
            Id = reader.ReadString();
            Hash = reader.ReadString();
        }
    }
}
