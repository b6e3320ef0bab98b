using System.IO;
using System.Threading.Tasks;

namespace MelveVia.Grpc.Common.Interfaces
{
    /// <summary>
    /// Represents a service for downloading reports files with parallel migration items
    /// </summary>
    public interface ILogProvider
    {
        /// <summary>
        /// The caller owns the returned stream and must dispose it.
        /// </summary>
        Task<Stream> Generate();
    }
}
