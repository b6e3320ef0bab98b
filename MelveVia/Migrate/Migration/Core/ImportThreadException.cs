/*
 * Declares a serializable exception type with the three usual constructors, carrying only a
 * message and an optional inner exception.
 */
using System;

namespace MelveVia.Migrate.Migration.Core
{
    [global::System.Serializable]
    public class ImportThreadException : Exception
    {
        #region Constructors

        public ImportThreadException() { }
        public ImportThreadException(string message) : base(message) { }
        public ImportThreadException(string message, Exception innerException) : base(message, innerException) { }

        #endregion Constructors
    }
}
