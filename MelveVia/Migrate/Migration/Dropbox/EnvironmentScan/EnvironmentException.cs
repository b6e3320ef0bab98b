using System;

namespace MelveVia.Migrate.Migration.Dropbox.EnvironmentScan
{
    /// <summary>
    /// A scan item that the environment scan can't work with, such as an unknown export type.
    /// </summary>
    public class EnvironmentException : Exception
    {
        public EnvironmentException(string message) : base(message)
        {
        }
    }
}
