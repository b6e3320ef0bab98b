using System;

namespace MelveVia.Migrate.Common
{
    /// <summary>
    /// This exception indicates that the bradb failed to retrieve the requested data because the underlying source
    /// data were not preset.
    /// </summary>
    [Serializable]
    public class MissingDataException : Exception
    {
        /// <summary>
        /// Thrown when requested data cannot be returned because its source data is absent.
        /// </summary>
        public MissingDataException()
        {
        }

        public MissingDataException(string message) : base(message)
        {
        }

        public MissingDataException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
